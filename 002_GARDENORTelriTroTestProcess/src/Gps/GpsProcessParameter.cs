/*
 * Declares plain parameter holders for GPS test steps and a GPS test point. The classes have no
 * methods or logic, so callers read and write every setting directly through public fields or
 * auto-properties. Reference fields such as the PRN lists start as null, and value fields start as
 * zero or false, until a caller assigns them.
 */
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using System;
using System.Collections.Generic;

namespace GARDENOR.TelriTro.TestProcess.Gps
{
    public class PieceNormalParameter
    {
        public int waitForRefixTimeout;
        public double outputAttenuation;
        /// <summary>
        /// No constructor creates this list, so it stays null until a caller assigns one.
        /// </summary>
        public List<int> numberPRNs;
    }
    public class ReadPieceParameter
    {
        public int sampleNumber; 
        public int patternSNRAttemptTimes; 
        public bool isCheck;   
        public double judgmentValue;  
        public double outlierLimit; 
        public double repeatabilityOffsetCN0;
        public List<int> numberPRNs;
    }
    /// <summary>
    /// Pairs one power value with one cn value; nothing here enforces units or an order across
    /// instances.
    /// </summary>
    public class MappingPowerToCN
    {
        public double power;
        public double cn;
    }
    public class SelfAdaptionTestParameter
    {
        public double initialPower;
        public double maxAelfAdapt;
    }
    public class LinearizationTestParameter
    {
        public int sampleNumber;
        public double changeDelay;
        public double powerStep; 
        public int rangeNumber; 
        public List<int> numberPRNs;
    }
    public class StepSearchParameter
    {
        /// <summary>
        /// A free string that this class never checks against any set of allowed values.
        /// </summary>
        public string testType; 
        public double startSearchCN; 
        public double powerChangeDelay; 
        public int fixAttemptTimes; 
        public double powerChangeToInitialDelay; 
        public double coarseSearchStep; 
        public double sensitivitySearchAccuracy; 
        public int largeStepCoun; 
        public int smallStepCoun; 
        public int searchPositionCount; 
        public int sensitivitySearchRepetition; 
        public int sensitivitySearchPowerBack;
        public List<int> numberPRNs; 
        public double outlierLimit; 
        public int coldRestartTimeout;
        public int successRateEIS;
        public int successRate;
        public bool isColdStart;
    }
    public class RepeatScenariol
    {
        public List<int> numberPRNs;
        public int repeatScenarioInterval;
        public int replayScenarioDelay;
        public double initialPower;
    }
    /// <summary>
    /// The only class here that uses properties instead of fields, and the only one that implements
    /// an interface.
    /// </summary>
    public class GpsTestPoint : GARDENOR.TelriTro.Base.Interface.ITestProcess.ITestPoint
    {
        /// <summary>
        /// Null until set, so callers must assign the list before using it.
        /// </summary>
        public List<double> FreqList { get; set; }
        /// <summary>
        /// The attribute lacks the error flag, so any use of Freq still compiles but raises a
        /// warning that points to FreqList.
        /// </summary>
        [Obsolete("无源测试请使用FreqList属性")]
        public double Freq { get; set; }
        public Polar PolarTarget { get; set; }
        public double ThetaTarget { get; set; }
        public double PhiTarget { get; set; }
    }
}
