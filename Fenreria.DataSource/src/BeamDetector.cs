/*
 * Reports a beam when at least 50 pixels stand Threshold or more above the frame's darkest pixel:
 * one pass over Width * Height values finds the minimum, a second counts and returns true at the
 * 50th hit. An empty frame returns false.
 */
using System.Runtime.CompilerServices;
using Fenreria.Interfaces;
using Fenreria.Interfaces.DataSource;

namespace Fenreria.DataSource;
public class BeamDetector : IBeamDetector
{
    public int Threshold { get; set; }

    public BeamDetector()
    {
        Threshold = 645922816;
    }
    public bool IsBeamPresent(IFrame f)
    {
        int count = 0;
        int[] data = f.Data;
        int pixelCount = f.Width * f.Height;
        int minimum = int.MaxValue;
        for (int i = 0; i < pixelCount; i++)
        {
            if (data[i] < minimum)
            {
                minimum = data[i];
            }
        }
        for (int i = 0; i < pixelCount; i++)
        {
             if (unchecked(data[i] - minimum) >= Threshold)
             {
                if (++count == 50)
                {
                    return true;
                }
             }
        }
        return false;
    }
}
