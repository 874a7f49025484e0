/*
 * Enumerates three ways to choose a divergence computation: by focal length, or by one of two
 * far-field methods.
 */
namespace Fenreria.Interfaces.ResultEngine
{
    public enum DivergenceMethod
    {
        FocalLength,
        FarFieldWideAngle,
        FarField2Point
    }
}
