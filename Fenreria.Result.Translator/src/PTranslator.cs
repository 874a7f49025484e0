/*
 * Power variant of PETranslator: conversion is unchanged, but units are reported only for the
 * ENERGY monitor type, with the trailing J replaced by W.
 */
using Fenreria.Interfaces.ResultEngine;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Results;
using EvsaLix.Results.Translation;

namespace Fenreria.Result.Translator
{
    public class PTranslator : PETranslator
    {
        public PTranslator(ISupportInterfaceX resultEngine, ISupportInterfaceX translatorTrunk)
            : base(resultEngine, translatorTrunk)
        {
        }

        public override string Units
        {
            get
            {
                // Example: base "mJ" becomes "mW" and plain "J" becomes "W"; every other monitor
                // type gives an empty string.
                if (_peType != EnergyMonitorType.ENERGY)
                    return string.Empty;

                var unitStr = base.Units;
                return unitStr.Length == 1
                    ? "W"
                    : unitStr.Substring(0, unitStr.Length - 1) + "W";
            }
        }
    }
}
