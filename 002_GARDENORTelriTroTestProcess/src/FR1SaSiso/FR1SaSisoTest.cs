/*
 * Runs a TRP and/or TIS measurement sequence against a device connected to the NR SA signalling
 * meter, taking EIRP reads for TRP points and a BLER-driven EIS search for TIS points. The host
 * calls TestCheck first to parse the template into SaModel and TestMode, connect the meter, build
 * TestSequences and load path loss. Initialized then creates one result database per selected mode
 * in DBObj, and StartTest runs Launch on a background thread. Launch takes one point at a time: it
 * moves the positioner, reconnects the device, configures the meter, reads and corrects the value,
 * and stores an ActiveResultModel in trpRets or tisRets. Finish then either writes metadata, path
 * loss and results into the open databases or deletes them, and errors throughout go to
 * TestException, whose answer chooses between retrying and cancelling.
 */
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.Algorithm.FileOperation;
using GARDENOR.TelriTro.Algorithm.GtbManage;
using GARDENOR.TelriTro.Algorithm.KeyValue;
using GARDENOR.TelriTro.Algorithm.KeyValue.ResultModel;
using GARDENOR.TelriTro.Algorithm.Model;
using GARDENOR.TelriTro.Algorithm.Report.RoadDamage;
using GARDENOR.TelriTro.Base;
using GARDENOR.TelriTro.Base.Common;
using GARDENOR.TelriTro.Base.Common.Attribute;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Base.Model.App;
using GARDENOR.TelriTro.Base.Model.Base;
using GARDENOR.TelriTro.Dao.App;
using GARDENOR.TelriTro.Dao.Gtb;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8000a;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8000a.Function;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.MeterBase;
using GARDENOR.TelriTro.HAL.LAL.DeviceControl;
using GARDENOR.TelriTro.TestProcess.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace GARDENOR.TelriTro.TestProcess.FR1SaSiso
{
    /// <summary>
    /// The TID value is the only template id that CreateTemplate and CreateSequences accept;
    /// template content carrying any other id is rejected there.
    /// </summary>
    [TID("010009001")]
    public class FR1SaSisoTest : IDataAction, IDataBaseProcess, ITestCheck, ITestFunction, ITestInformation, ITest, ITestProcessCtrl
    {
        /// <summary>
        /// 测试模式
        /// </summary>
        public EnumModeType TestMode { get; private set; }

        /// <summary>
        /// 测试输出文件的路径
        /// </summary>
        public Dictionary<string, string> DBPath { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// 测试数据库对象
        /// </summary>
        private Dictionary<string, GtbService> DBObj = new Dictionary<string, GtbService>();

        /// <summary>
        /// 路损数据列表
        /// </summary>
        private List<PathLoss> pathLosse = null;

        /// <summary>
        /// 测试点步进位置
        /// </summary>
        public int TestPointPlace { get; private set; } = -1;

        /// <summary>
        /// 测试流程
        /// </summary>
        public List<ITestPoint> TestSequences { get; private set; } = new List<ITestPoint>();

        /// <summary>
        /// 测试ID
        /// </summary>
        public string TestID { get; private set; } = string.Empty;

        /// <summary>
        /// 模板
        /// </summary>
        private FrSaSisoAnritsu8000ADefalultModel SaModel = null;

        /// <summary>
        /// Result records keyed by TrpValue or TisValue. An entry exists only for a mode whose bit
        /// was set when InitTestProcess ran, and EndTest reads an entry only after checking that
        /// DBObj holds the same key.
        /// </summary>
        private Dictionary<string, t_test_results> dicTestResults = new Dictionary<string, t_test_results>();
        /// <summary>
        /// Metadata per mode. Both entries can point at the same GtbSASisoMetaModel instance,
        /// because InitTestProcess builds one object and only changes ActiveTestTarget between the
        /// TRP and TIS files.
        /// </summary>
        private Dictionary<string, GtbSASisoMetaModel> dicGtbMetaModel = new Dictionary<string, GtbSASisoMetaModel>();

        /// <summary>
        /// Lower-case keys for DBObj, dicTestResults and dicGtbMetaModel; their upper-case forms
        /// name the result sub-folders, the .gtb file suffix and the ActiveTestTarget metadata
        /// value.
        /// </summary>
        public const string TrpValue = "trp";
        public const string TisValue = "tis";

        /// <summary>
        /// 模板内容
        /// </summary>
        private string templateContent = string.Empty;

        /// <summary>
        /// Regenerated by InitFile as 32-digit hexadecimal GUID strings; they become the ids of the
        /// result records and tag every RawData event with the report of its test type.
        /// </summary>
        private string trpRepotID = "";
        private string tisReportID = "";

        /// <summary>
        /// Filled by OnSaveRawData during Launch, one entry per measured point, split by the
        /// result's direction; EndTest reads them back when results are written into the databases.
        /// </summary>
        private List<ActiveResultModel> trpRets = new List<ActiveResultModel>();
        private List<ActiveResultModel> tisRets = new List<ActiveResultModel>();

        /// <summary>
        /// Absolute path of the most recently created result file; every CreateFileInitGtb call
        /// overwrites it, so with both modes it ends up holding the TIS file.
        /// </summary>
        private string fullPath;
        /// <summary>
        /// 测试工作区
        /// </summary>
        private string testBasePath;

        /// <summary>
        /// 是已经关联性测试
        /// </summary>
        public bool isRelevance = false;

        /// <summary>
        /// Guards StartTest against a second launch: set before the worker starts and cleared in
        /// the worker's finally block once Launch returns or throws.
        /// </summary>
        private bool isWorkerRun = false;
        /// <summary>
        /// The thread running Launch; Cancel, EmergencyStop, Suspend and Resume act on it and
        /// return failure while it is still null.
        /// </summary>
        private Thread testWorker;

        /// <summary>
        /// Only stores the id and the raw template text; nothing is parsed until TestCheck calls
        /// CreateTemplate.
        /// </summary>
        public FR1SaSisoTest(string testID, string content)
        {
            this.TestID = testID;
            this.templateContent = content;
        }

        /// <summary>
        /// 设置仪器测试环境
        /// </summary>
        /// <returns></returns>
        public ReturnInfo InitNrEnv()
        {
            // Pushes the template's public settings to the meter in a fixed order and stops at the
            // first call whose ReturnInfo is not OK, returning that result unchanged. SaModel must
            // already be set by CreateTemplate, otherwise the first property access throws.
            ReturnInfo returnInfo;
            IAnritsu8000aSA meter8000A = FactoryDevice.Factory.GetMeterAnritsu8000A();
            FrSaSisoAnritsu8000ADefalultModel saModel = this.SaModel;
            returnInfo = meter8000A.BeforeSetSignalInfo();
            if (!returnInfo.isOK) return returnInfo;
            meter8000A.ConnectInputPower = saModel.publicPart.inputPowerforNRConnecting.Value;
            meter8000A.ConnectOutputPower = saModel.publicPart.outputLevelforNRConnecting.Value;
            Anritsu8820LTETPC TpcMode = Utils.CastEnumStr<Anritsu8820LTETPC>(saModel.publicPart.uplinkMode, true);
            FR5GMode nRMode = FR5GMode.SA;
            // TpcMode and nRMode are stored on the meter object first; SetUplinkMode below reads
            // TpcMode back from the meter, so this assignment must stay ahead of that call.
            meter8000A.TpcMode = TpcMode;
            meter8000A.nRMode = nRMode;
            int rfSlot = saModel.publicPart.rfSlot;
            int trxx = saModel.publicPart.trxx;
            meter8000A.RfSlot = rfSlot;
            meter8000A.Trx = trxx;
            AnritsuRFOut AnurfOut = Utils.CastEnumStr<AnritsuRFOut>(saModel.publicPart.rfOut5GTx, true);
            returnInfo = meter8000A.SetDuplexMode(saModel.publicPart.frBand.duplexMode);
            if (!returnInfo.isOK) return returnInfo;
            // The band text loses its prefix before parsing: "n78" becomes "N78", then "78", and
            // 78 is passed to SetBand. Text with no digits left after the replace makes int.Parse
            // throw instead of returning a failed ReturnInfo.
            returnInfo = meter8000A.SetBand(int.Parse(saModel.publicPart.frBand.bandNum.ToUpper().Replace("N", "")));
            if (!returnInfo.isOK) return returnInfo;
            returnInfo = meter8000A.SetBandwidth(saModel.publicPart.frBand.bandwidth.Value);
            if (!returnInfo.isOK) return returnInfo;
            returnInfo = meter8000A.SetUplinkMode(meter8000A.TpcMode);
            if (!returnInfo.isOK) return returnInfo;
            returnInfo = meter8000A.SetMCC(saModel.publicPart.mcc.Value.ToString());
            if (!returnInfo.isOK) return returnInfo;
            returnInfo = meter8000A.SetMNC(saModel.publicPart.mnc);
            if (!returnInfo.isOK) return returnInfo;
            returnInfo = meter8000A.SetAuth(saModel.publicPart.authentication);
            if (!returnInfo.isOK) return returnInfo;
            returnInfo = meter8000A.SetKeyK(saModel.publicPart.securityKey.value);
            if (!returnInfo.isOK) return returnInfo;
            // OPC is optional: an empty or whitespace value skips SetOPC and the setup goes
            // straight on to the integrity algorithm.
            if (!saModel.publicPart.opc.IsNullOrWhiteSpace())
            {
                returnInfo = meter8000A.SetOPC(saModel.publicPart.opc);
                if (!returnInfo.isOK) return returnInfo;
            }
            returnInfo = meter8000A.SetIntegrity(saModel.publicPart.integrityAlgorithm);
            if (!returnInfo.isOK) return returnInfo;
            returnInfo = meter8000A.SetpMax(saModel.publicPart.pmax5G);
            if (!returnInfo.isOK) return returnInfo;
            returnInfo = meter8000A.SetChannelsetMode(saModel.publicPart.channelSettingMode);
            if (!returnInfo.isOK) return returnInfo;
            returnInfo = meter8000A.SetCoresetSymbol(saModel.publicPart.coresetSymbol);
            if (!returnInfo.isOK) return returnInfo;
            returnInfo = meter8000A.SetCoresetRB(saModel.publicPart.coresetRB);
            
            if (!returnInfo.isOK) return returnInfo;
            returnInfo = meter8000A.SetCCEIdxType(saModel.publicPart.cceIndexAllocationType);
            if (!returnInfo.isOK) return returnInfo;
            returnInfo = meter8000A.SetUIAntPortDci(saModel.publicPart.ulAttenuation.Value);
            if (!returnInfo.isOK) return returnInfo;
            returnInfo = meter8000A.SetTXOut(AnurfOut);
            if (!returnInfo.isOK) return returnInfo;
            // The SCS text is parsed as an integer and applied to the carrier labelled "PCC";
            // non-numeric text throws rather than producing a failed result.
            returnInfo = meter8000A.SetDLSCS(int.Parse(saModel.publicPart.scs), "PCC");
            if (!returnInfo.isOK) return returnInfo;
            // External loss uses the same RF output chosen for SetTXOut plus the uplink and
            // downlink attenuations; DataOutput applies these same two attenuations again to each
            // reading.
            returnInfo = meter8000A.SetExtLoss(AnurfOut, saModel.publicPart.ulAttenuation.Value, saModel.publicPart.dlAttenuation.Value);
            if (!returnInfo.isOK) return returnInfo;
            returnInfo = meter8000A.SetInputPower(saModel.publicPart._5gDefaultInputLevel.Value);
            if (!returnInfo.isOK) return returnInfo;
            returnInfo = meter8000A.SetOutputPower(saModel.publicPart._5gOutputLevel.Value);
            if (!returnInfo.isOK) return returnInfo;
            return new ReturnInfo();
        }
        /// <summary>
        /// 设置NR调度类型
        /// </summary>
        /// <param name="dlChannel">NR下行信道号</param>
        /// <returns></returns>
        public ReturnInfo SetNRScheduleType(int dlChannel)
        {
            // Chooses the band table row whose chan parses to dlChannel and programs that row's RB
            // allocation. The meter is activated and tuned to the channel before the lookup, so a
            // channel absent from both tables still retunes the meter and then returns the
            // trans0114 failure.
            IAnritsu8000aSA meter8000A = FactoryDevice.Factory.GetMeterAnritsu8000A();
            FrSaSisoAnritsu8000ADefalultModel saModel = this.SaModel;
            meter8000A.Active();
            meter8000A.SetChannel5G(dlChannel, 0, 0);
            // Rows whose chan text is not an integer never match. When rxValue has a match, its
            // index is used for both tables; only without one is the txValue index used, so row N
            // of rxValue and row N of txValue act as one setting. Example: dlChannel 100 found at
            // rxValue[2] programs rxValue[2] and txValue[2].
            var rx = saModel.publicPart.frBand.rxValue.FirstOrDefault(i => int.TryParse(i.chan, out int channel) && channel == dlChannel);
            var tx = saModel.publicPart.frBand.txValue.FirstOrDefault(i => int.TryParse(i.chan, out int channel) && channel == dlChannel);
            if (rx != null || tx != null)
            {
                int index = rx == null ? saModel.publicPart.frBand.txValue.ToList().IndexOf(tx) : saModel.publicPart.frBand.rxValue.ToList().IndexOf(rx);
                if (index < 0) return new ReturnInfo(false, 400001, "trans0114");
                meter8000A.SetScheduleType(saModel.publicPart.nrScheduleType);
                // A missing TBS value falls back to 5 for that direction.
                int ulMscs = saModel.publicPart.ulTBS14_69 ?? 5;
                int dlMscs = saModel.publicPart.dlTBS14_69 ?? 5;
                // Each direction is programmed only when its table is long enough for the index
                // and that row is enabled; otherwise that direction keeps whatever RB setting the
                // meter already has.
                if (saModel.publicPart.frBand.rxValue.Length > index && saModel.publicPart.frBand.rxValue[index].isEnabled)
                {
                    meter8000A.SetDlRB(int.Parse(saModel.publicPart.frBand.rxValue[index].dlRBSize), int.Parse(saModel.publicPart.frBand.rxValue[index].dlRBStart),
                    saModel.publicPart.nrDLMSCTable, dlMscs, int.Parse(saModel.publicPart.ulAggLevel));
                }
                if (saModel.publicPart.frBand.txValue.Length > index && saModel.publicPart.frBand.txValue[index].isEnabled)
                {
                    meter8000A.SetUlRB(int.Parse(saModel.publicPart.frBand.txValue[index].ulRBSize), int.Parse(saModel.publicPart.frBand.txValue[index].ulRBStart),
                     saModel.publicPart.nrULMSCTable, ulMscs, int.Parse(saModel.publicPart.ulAggLevel));
                }
                return new ReturnInfo();
            }
            else
            {
                return new ReturnInfo(false, 400001, "trans0114");
            }
        }

        /// <summary>
        /// 设置仪器的TRP测试环境
        /// </summary>
        /// <returns></returns>
        public ReturnInfo SetTrpEnv(int trpMeasCnt)
        {
            // Pass-through to the meter; SetTestInfoToMeter calls it with a count of 2 for every
            // TRP point.
            IAnritsu8000aSA meter = FactoryDevice.Factory.GetMeterAnritsu8000A();
            // Set TRP environment
            return meter.SetTRPEnv(trpMeasCnt);
        }


        /// <summary>
        /// 设置仪器的TIS测试环境
        /// </summary>
        /// <returns></returns>
        public ReturnInfo SetTisEnv(int tisMeasCnt)
        {
            // Same as SetTrpEnv for TIS points; the false flag is passed to the meter unchanged.
            IAnritsu8000aSA meter = FactoryDevice.Factory.GetMeterAnritsu8000A();
            return meter.SetTISEnv(tisMeasCnt, false);
        }

        /// <summary>
        /// 调用EIRP的读取接口
        /// </summary>
        /// <param name="eirp"></param>
        /// <returns></returns>
        public ReturnInfo ReadEirp(double inputPower, double outputPower, out double eirp, int retryCount = 3)
        {
            // Activates the meter, then tries ReadEirp up to retryCount times and returns success
            // at the first OK read, with eirp holding that value. Each failed try resets eirp to
            // NaN, so after all tries fail eirp is NaN and the success flag is the negation of
            // IsInvalidMeasuredResult for NaN. A retryCount of 0 or less skips the loop with that
            // same outcome.
            IAnritsu8000aSA meter8000A = FactoryDevice.Factory.GetMeterAnritsu8000A();
            eirp = double.NaN;
            ReturnInfo returnInfo = meter8000A.Active();
            while (retryCount-- > 0)
            {
                returnInfo = meter8000A.ReadEirp(inputPower, outputPower, ref eirp);
                if (returnInfo.isOK)
                {
                    return new ReturnInfo();
                }
                eirp = double.NaN;
            }

            return new ReturnInfo(!CommonFunction.IsInvalidMeasuredResult(eirp));
        }


        /// <summary>
        /// 调用EIS的读取接口
        /// </summary>
        /// <param name="eis"></param>
        /// <returns></returns>
        public ReturnInfo ReadEis(bool isBLER, int largePacket, int smallPacket, double inputPower, double testPower, double maxStep, double minStep, int timeout, double riskThreshold, double threshold, out double eis, int retryCount = 3)
        {
            // Walks the power down until BLER rises above a limit, in two passes. The first pass
            // uses smallPacket, maxStep and riskThreshold; the second restarts from the last
            // passing level with largePacket, minStep and threshold. Each pass reconnects first,
            // and a failed reconnect, or a BLER still invalid after retryCount reads, ends with
            // eis at NaN and a failed result.
            IAnritsu8000aSA meter8000A = FactoryDevice.Factory.GetMeterAnritsu8000A();
            ReturnInfo returnInfo = meter8000A.Active();
            int packet = smallPacket;
            double bler = double.NaN;
            double testPo = testPower;
            double lastDBler = testPo;
            double lastUBler = testPo;
            double step = maxStep;
            double bacceptRisk = riskThreshold;
            // Holds the latest BLER; reset to 0 at the start of every pass so the first read of
            // each pass always happens.
            double roughMeterBasedMeasurementValues = 0;
            while (true)
            {
                returnInfo = meter8000A.Reconnect();
                if (!returnInfo.isOK)
                {
                    eis = double.NaN;
                    return new ReturnInfo(false);
                }
                returnInfo = meter8000A.IsConnected();
                roughMeterBasedMeasurementValues = 0;
                // Reads at lastDBler and steps down while BLER stays at or below the pass's limit,
                // so the loop exits one step below the first failing level. Example with testPower
                // -80 and maxStep 2: reads at -80 and -82 pass, -84 fails, and lastDBler ends at
                // -86.
                while (returnInfo.isOK && roughMeterBasedMeasurementValues <= bacceptRisk)
                {
                    int retry = retryCount;
                    while (retry-- > 0)
                    {
                        // A failed read re-activates the meter and retries at the same power and
                        // packet count; the log line shows NaN for BLER after such a failure.
                        returnInfo = meter8000A.ReadBLER(packet, isBLER, timeout, inputPower, lastDBler, ref bler);
                        LogHelper.Test(LogLevel.Info, $"power:{lastDBler:0.##}(packet:{packet:0.##}):: BLER:{bler:0.##}%");
                        if (returnInfo.isOK)
                        {
                            break;
                        }
                        bler = double.NaN;
                        returnInfo = meter8000A.Active();
                    }

                    if (CommonFunction.IsInvalidMeasuredResult(bler))
                    {
                        eis = double.NaN;
                        return new ReturnInfo(false, 0, "ReadEis error");
                    }
                    roughMeterBasedMeasurementValues = bler;
                    // Whenever lastDBler has dropped below lastUBler the two values are exchanged
                    // before stepping down; in the first pass both start at testPower, so no
                    // exchange happens there.
                    if (lastDBler < lastUBler)
                    {
                        double swap = lastDBler;
                        lastDBler = lastUBler;
                        lastUBler = swap;
                    }
                    lastDBler -= step;
                }
                // The fine pass ends here, and so does the first pass when maxStep equals minStep.
                // eis is the last passing level: in the example, -86 + 2 × 2 = -82. When eis is at
                // or above testPower the result still counts as success but carries the "result is
                // unreliable" message, which DataOutput logs.
                if (step == minStep)
                {
                    eis = lastDBler + step * 2;
                    returnInfo = meter8000A.OptimizePage();
                    return new ReturnInfo(true, 0, eis >= testPower ? "result is unreliable" : string.Empty);
                }
                // Coarse-to-fine switch: lastDBler goes back up to the last passing level (-86 + 4
                // = -82 in the example) and lastUBler to one coarse step below the exit point
                // (-88), then the outer loop repeats from -82 with minStep, largePacket and
                // threshold.
                lastUBler = lastDBler - step;
                lastDBler = lastDBler + step * 2;
                step = minStep;
                packet = largePacket;
                bacceptRisk = threshold;
            }
        }

        #region 事件
        /// <summary>
        /// 原始数据上传事件
        /// </summary>
        public event Action<RawDataArgs> RawData;

        /// <summary>
        /// 异常上报事件
        /// </summary>
        public event Func<ExceptionArgs, ReturnInfo> TestException;

        /// <summary>
        /// 测试状态上报事件
        /// </summary>
        public event Action<EndArgs> TestStatus;

        /// <summary>
        /// 测试异常
        /// </summary>
        /// <returns></returns>
        public void TestErr(int ErrorCode, string Inf, bool ifCont = true)
        {
            // Logs, then raises TestException with the given continue flag; whatever the handler
            // returns is dropped.
            LogHelper.Test(LogLevel.Error, Inf);
            TestException?.Invoke(new ExceptionArgs(TestID, Inf, ifCont, TestMode, ErrorCode));
        }

        /// <summary>
        /// 测试异常
        /// </summary>
        /// <returns></returns>
        public ReturnInfo TestErr(int ErrorCode, string Inf)
        {
            // Returns the handler's answer, or null when no handler is attached. Callers in this
            // class read an OK answer as a request to cancel and a non-OK answer as a request to
            // retry.
            LogHelper.Test(LogLevel.Error, Inf);

            return TestException?.Invoke(new ExceptionArgs(TestID, Inf, true, TestMode, ErrorCode));
        }
        private void OnTestException(string msg, bool isContinue, int errorcode)
        {
            // Raises TestException without logging; Launch calls it after it has already logged
            // the full exception text.
            TestException?.Invoke(new ExceptionArgs(TestID, msg, isContinue, TestMode, errorcode));
        }

        /// <summary>
        /// Publishes one point as a single-entry list: the complex pair goes into values as real
        /// then imaginary, with the point's frequency, angles and polarization, and the event
        /// carries the report ID that matches the point's test type.
        /// </summary>
        private void OnRawData(FR1SaSisoTestPoint testPoint, double real, double imag)
        {
            List<TestResultData> resultData = new List<TestResultData>();
            TestResultData tmp = new TestResultData();
            tmp.values = new List<double>();
            tmp.freq = testPoint.Freq;
            tmp.phiAngle = testPoint.PhiTarget;
            tmp.thetaAngle = testPoint.ThetaTarget;
            tmp.polar = testPoint.PolarTarget;
            tmp.values.Add(real);
            tmp.values.Add(imag);
            resultData.Add(tmp);

            RawData?.Invoke(new RawDataArgs(resultData, default(TimeSpan), testPoint.testType, TestID, testPoint.testType == EnumModeType.TRP ? trpRepotID : tisReportID));
        }
        #endregion

        /// <summary>
        /// 创建数据报告输出文件
        /// </summary>
        public ReturnInfo InitFile()
        {
            // The report IDs must exist before InitTestProcess, which copies them into the result
            // records; any exception on the way becomes a failed ReturnInfo with the exception
            // message.
            try
            {
                trpRepotID = Guid.NewGuid().ToString("N");
                tisReportID = Guid.NewGuid().ToString("N");
                return InitTestProcess();
            }
            catch (Exception e)
            {
                return new ReturnInfo(false, 0, e.Message);
            }
        }

        /// <summary>
        /// 清空测试数据文件
        /// </summary>
        public void DeleteTestFile()
        {
            // The log is shut and every non-null database closed before the 2.5 second wait and
            // the recursive delete of the run folder.
            LogHelper.ShutDownTestLog();
            foreach (GtbService DB in DBObj.Values)
            {
                DB?.Close();
            }
            CommonFunction.DoBusyWait(2500);
            if (Directory.Exists(this.testBasePath))
            {
                Directory.Delete(this.testBasePath, true);
            }
        }

        /// <summary>
        /// 保存测试原始数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private ReturnInfo OnSaveRawData(ActiveResultModel data)
        {

            // Matching is exact and case-sensitive: "TX" goes to the TRP list, "RX" to the TIS
            // list, and anything else, including "Tx", is rejected with a test type error that
            // Launch treats as a retry of the point.
            switch (data.direction)
            {
                case "TX":
                    trpRets.Add(data);
                    return new ReturnInfo();
                case "RX":
                    tisRets.Add(data);
                    return new ReturnInfo();
                default:
                    return new ReturnInfo(false, 0, "test type error");
            }
        }

        /// <summary>
        /// 测试开始初始化
        /// </summary>
        /// <returns></returns>
        public ReturnInfo InitTestProcess()
        {
            // Resolves the task item through its meter link to the meter and function records,
            // then names the run folder Result/<function name>/<template id>_<start time as
            // yyyyMMddHHmmss>, relative to the working directory.
            t_task_items taskItem = AppService.QueryTaskItembyId(TestID);
            // testStartTime is reset here, so the folder name, the result records' creation time
            // and the metadata times all share this moment.
            this.testStartTime = DateTime.Now;
            string startTime = this.testStartTime.ToString("yyyyMMddHHmmss");
            t_func_meter_links funcMeter = AppService.QueryFuncMeterLink(taskItem.func_meter_id);
            t_meters metersInfo = AppService.QueryMeter(funcMeter.meter_id);
            t_functions functionsInfo = AppService.QueryFunction(funcMeter.function_id);
            this.testBasePath = Path.Combine("Result", functionsInfo.name, $"{SaModel.id}_{startTime}");

            GtbSASisoMetaModel meta = new GtbSASisoMetaModel();
            meta.Instrument = metersInfo.name;
            meta.FunctionId = functionsInfo.id;
            meta.FunctionName = functionsInfo.name;
            // Start and end time begin equal with a duration of "0"; EndTest replaces them through
            // MetaUpdate when the run finishes.
            meta.StartTime = TimeStampHelper.ConvertDateTimeInt(testStartTime).ToString();
            meta.EndTime = TimeStampHelper.ConvertDateTimeInt(testStartTime).ToString();
            meta.Duration = "0";
            meta.Description = "";
            meta.ResultScale = GlobalConfig.ResultScale;
            meta.ThetaScale = GlobalConfig.ThetaScale;
            meta.PhiScale = GlobalConfig.PhiScale;
            meta.FreqScale = GlobalConfig.FreqScale;
            meta.Template = this.templateContent;
            meta.TemplateId = SaModel.id;
            meta.TemplateTestType = SaModel.publicPart.testType;
            meta.ModelName = GlobalConfig.DutModelName;
            meta.ProjectName = GlobalConfig.DutProjectName;
            meta.KeyValue = "";
            // For the Load pattern the passive report's stored template is copied into the
            // metadata; the passive database is opened only for this read and disposed right
            // after.
            if (SaModel.publicPart.keyActivePoints.patternResult == "Load")
            {
                using (var gtbs = new GtbService(SaModel.publicPart.keyActivePoints.passiveReport))
                {

                    meta.ActiveRelevanceTemplate = gtbs.MetaSelect().Find(p => p.name == "template").value;
                }
            }
            // Bit 2 of TestMode selects the TRP file and bit 3 the TIS file; both blocks run when
            // both bits are set, giving two databases in separate sub-folders.
            if (CommonFunction.JudgmentDataBit((int)this.TestMode, 2))
            {
                t_test_results testResults = new t_test_results();
                testResults.id = this.trpRepotID;
                testResults.name = $"{SaModel.id}_{startTime}_{TrpValue.ToUpper()}.gtb";
                testResults.func_meter_id = taskItem.func_meter_id;
                testResults.path = Path.Combine(this.testBasePath, TrpValue.ToUpper());
                testResults.state = 1;
                testResults.create_time = testStartTime;
                dicTestResults[TrpValue] = testResults;
                // ActiveTestTarget is set immediately before CreateFileInitGtb, which writes the
                // metadata into the new file at once, so each file records its own target even
                // though both blocks modify the same meta object.
                meta.ActiveTestTarget = TrpValue.ToUpper();
                dicGtbMetaModel[TrpValue] = meta;
                this.CreateFileInitGtb("TRP", dicTestResults[TrpValue], dicGtbMetaModel[TrpValue]);
            }
            if (CommonFunction.JudgmentDataBit((int)this.TestMode, 3))
            {
                t_test_results testResults = new t_test_results();
                testResults.id = this.tisReportID;
                testResults.name = $"{SaModel.id}_{startTime}_{TisValue.ToUpper()}.gtb";
                testResults.func_meter_id = taskItem.func_meter_id;
                testResults.path = Path.Combine(this.testBasePath, TisValue.ToUpper());
                testResults.state = 1;
                testResults.create_time = testStartTime;
                dicTestResults[TisValue] = testResults;
                meta.ActiveTestTarget = TisValue.ToUpper();
                dicGtbMetaModel[TisValue] = meta;
                this.CreateFileInitGtb("TIS", dicTestResults[TisValue], dicGtbMetaModel[TisValue]);
            }
            return new ReturnInfo();
        }

        /// <summary>
        /// 创建数据报告输出文件
        /// </summary>
        public void CreateFileInitGtb(string gtbSuffix, t_test_results testResults, GtbMetaModel gtbDataModel)
        {
            // Builds an absolute path under the working directory, creates its folder, starts the
            // test log in the run folder, seeds the file from the component template and then
            // keeps an open GtbService for it in DBObj. Any suffix other than "TRP" is stored
            // under the TIS key.
            fullPath = Path.Combine(Environment.CurrentDirectory, testResults.path, testResults.name);
            string saveResultPath = Path.GetDirectoryName(fullPath);
            if (!Directory.Exists(saveResultPath)) Directory.CreateDirectory(saveResultPath);
            LogHelper.CreateTestLog(testBasePath);
            InitGtbFile(fullPath, gtbDataModel);
            if (gtbSuffix == "TRP")
                DBObj[TrpValue] = new GtbService(fullPath);
            else
                DBObj[TisValue] = new GtbService(fullPath);
        }

        /// <summary>
        /// 初始化Gtb文件
        /// </summary>
        /// <param name="gtbPath">gtbPath</param>
        /// <param name="gtbMetaModel"></param>
        /// <returns></returns>
        public bool InitGtbFile(string gtbPath, GtbMetaModel gtbMetaModel)
        {
            // Copies Component/test.gtb to gtbPath and returns false if the copy reports failure;
            // otherwise every metadata row is replaced with the model's rows through a service
            // that is disposed before returning.
            if (!FileHelper.CopyFile(Path.Combine(Environment.CurrentDirectory, "Component", "test.gtb"), gtbPath)) return false;
            using (GtbService service = new GtbService(gtbPath))
            {
                service.MetaDeleteAll();
                service.MetaInsert(gtbMetaModel.GetMeta());
            }
            return true;
        }
        /// <summary>
        /// 写入装载结果DataTable
        /// </summary>
        /// <param name="gtbService"></param>
        /// <param name="testResults"></param>
        private void WirteLoadResultData(GtbService gtbService, List<ActiveResultModel> testResults, EnumModeType type)
        {
            // Combines this run's single-point measurements with the passive report named in the
            // template: for each enabled point whose direction matches ("Tx" for TRP, "Rx" for
            // TIS, compared exactly) a full pattern is written at that point's rb frequency. Both
            // the test and the passive database are closed at the end, so the test database is
            // unusable afterwards.
            var passiveDB = new GtbService(SaModel.publicPart.keyActivePoints.passiveReport);

            int passiveFreq = 0;
            string passiveTemplate = null;
            // Reads two metadata rows from the passive report: freq_scale, parsed as an integer,
            // and the stored template text; when a row is absent the value stays 0 or null.
            passiveDB.MetaSelect().ForEach(i =>
            {
                if (i.name == "freq_scale")
                    passiveFreq = int.Parse(i.value);
                if (i.name == "template")
                    passiveTemplate = i.value;
            });
            TemplateParam passiveParam = YamlHelper.DeserializerParam<TemplateParam>(passiveTemplate);
            List<double> passiveTestFreqList = FreqChgHelper.FreqChg(passiveParam.modeFreq.frequency);


            List<double> passiveFreqList = new List<double>();
            switch (type)
            {
                case EnumModeType.TRP:
                    foreach (var testPoint in SaModel.publicPart.keyActivePoints.freqPoints)
                    {
                        if (!testPoint.isEnabled) continue;
                        if (testPoint.direction == "Tx")
                        {
                            WirteResultData(gtbService, passiveDB, testPoint.passive.Value, passiveFreq, testPoint.rb.Value, testResults, true);
                        }
                    }
                    break;
                case EnumModeType.TIS:
                    foreach (var testPoint in SaModel.publicPart.keyActivePoints.freqPoints)
                    {
                        if (!testPoint.isEnabled) continue;
                        if (testPoint.direction == "Rx")
                        {
                            WirteResultData(gtbService, passiveDB, testPoint.passive.Value, passiveFreq, testPoint.rb.Value, testResults, false);
                        }
                    }
                    break;
            }

            gtbService?.Close();
            passiveDB?.Close();
        }

        /// <summary>
        /// 写入数结果数据
        /// </summary>
        /// <param name="testResults"></param>
        private void WirteResultData(GtbService gtbTestService, GtbService gtbPassiveService, double passiveFreq, int passiveFreqScale, double rbFreq, List<ActiveResultModel> testResults, bool isTrp)
        {
            try
            {
                // Builds one result grid for a single frequency. The passive frequency is scaled
                // and rounded to the integer key the passive database uses: 3.5 with a freq_scale
                // of 1000 selects freq 3500. Its real and imaginary columns are turned by
                // CalcTestValue into an amplitude grid that the measured value then offsets point
                // by point.
                GtbDataModel passiveGtb = GtbDataFactory.CreateInstance(SaModel.publicPart.keyActivePoints.passiveReport, false);
                Dictionary<string, int> args = new Dictionary<string, int>
                {
                    { "freq", (int)Math.Round(passiveFreq * passiveFreqScale) }
                };

                List<string> columnName = new List<string>() { "real", "imaginary" };
                passiveGtb.ResultModel.ResultSet = gtbPassiveService.ResultsSelect(args, columnName);
                GridTestData keyValuePairs;
                CalcTest.CalcTestValue(passiveGtb, out keyValuePairs);

                // The offset is powerRev of the first stored result in the matching list whose
                // rbFreq passes Contrast against this rbFreq.
                double testPowerPow = 0;
                if (isTrp)
                    testPowerPow = trpRets.Find(i => i.rbFreq.Contrast(rbFreq)).powerRev;
                else
                    testPowerPow = tisRets.Find(i => i.rbFreq.Contrast(rbFreq)).powerRev;

                Dictionary<Tuple<double, Polar, double, double>, IQResult> resultSet = new Dictionary<Tuple<double, Polar, double, double>, IQResult>();
                foreach (var power in keyValuePairs.resultSetAmplitude)
                {
                    // TRP adds the passive amplitude and TIS subtracts it: with powerRev 10 and a
                    // passive value of -2, TRP stores 8 and TIS stores 12. Every key is rewritten
                    // with rbFreq as its frequency, so the grid is stored at the active frequency
                    // rather than the passive one.
                    if (isTrp)
                    {
                        double powerRaw = testPowerPow + power.Value;
                        resultSet.Add(new Tuple<double, Polar, double, double>(rbFreq, power.Key.Item2, power.Key.Item3, power.Key.Item4), new IQResult { real = powerRaw });
                    }
                    else
                    {
                        double powerRaw = testPowerPow - power.Value;
                        resultSet.Add(new Tuple<double, Polar, double, double>(rbFreq, power.Key.Item2, power.Key.Item3, power.Key.Item4), new IQResult { real = powerRaw });
                    }
                }

                List<Result> resultsDatas = new List<Result>();
                List<string> valueNames = new List<string>();
                valueNames.Add("real");
                valueNames.Add("imaginary");

                foreach (var item in resultSet)
                {
                    // Rows for Polar.total are not written; only the separate polarizations go
                    // into the results table.
                    if (item.Key.Item2 == Polar.total) continue;
                    Result results = new Result();
                    results.columnValue = new List<double>();
                    results.freq = rbFreq;
                    results.polar = item.Key.Item2;
                    results.theta = item.Key.Item3;
                    results.phi = item.Key.Item4;
                    results.columnValue.Add(item.Value.real);
                    results.columnValue.Add(item.Value.imaginary);
                    resultsDatas.Add(results);
                }

                // The scale is read from the test database itself, whereas the public overload
                // builds it from GlobalConfig.
                var scale = gtbTestService.SelectScale();

                gtbTestService.ResultsInsert(resultsDatas, valueNames, scale);
                // Every stored result matching rbFreq, not only the first, is also inserted as an
                // active row.
                if (isTrp)
                    gtbTestService.ResultActiveInsert(trpRets.FindAll(i => i.rbFreq.Contrast(rbFreq)));
                else
                    gtbTestService.ResultActiveInsert(tisRets.FindAll(i => i.rbFreq.Contrast(rbFreq)));
            }
            catch (Exception ex)
            {
                // Any failure is logged in full to the file log and replaced by a generic
                // exception, so the caller only sees the short message.
                LogHelper.Test(LogLevel.Error, $"Write result file error.{ex}", LogDisplay.File);
                throw new Exception("Write result file error.");
            }
        }

        /// <summary>
        /// Used for the None pattern: each stored result becomes one row at its own rbFreq, angles
        /// and polarization, with meterRawData as the real value and 0 as the imaginary value,
        /// scaled with the global settings; the service is closed afterwards, even for an empty
        /// list.
        /// </summary>
        public void WirteResultData(GtbService gtbService, List<ActiveResultModel> testResults)
        {
            List<Result> resultsDatas = new List<Result>();
            List<string> valueNames = new List<string>();
            valueNames.Add("real");
            valueNames.Add("imaginary");
            for (int i = 0; i < testResults.Count; i++)
            {
                Result results = new Result();
                results.columnValue = new List<double>();
                results.freq = testResults[i].rbFreq;
                results.phi = testResults[i].phiAngle;
                results.theta = testResults[i].thetaAngle;
                results.polar = testResults[i].polar;
                results.columnValue.Add(testResults[i].meterRawData);
                results.columnValue.Add(0);
                resultsDatas.Add(results);
            }
            ResultScale scale = new ResultScale()
            {
                result = GlobalConfig.ResultScale,
                theta = GlobalConfig.ThetaScale,
                phi = GlobalConfig.PhiScale,
                freq = GlobalConfig.FreqScale
            };
            gtbService.ResultsInsert(resultsDatas, valueNames, scale);
            gtbService?.Close();
        }

        /// <summary>
        /// Copies the passive report into relevaPath under the working directory, creating folders
        /// as needed, and links the copy to testResultsId. The link time comes from an existing
        /// result record with the same file name, falling back to testStartTime when none is found
        /// or its text does not parse; the stored path is the relative folder, such as the run
        /// folder's TRP/passive.
        /// </summary>
        public void AttachPassiveResult(string relevaPath, string testResultsId)
        {
            string passivePath = SaModel.publicPart.keyActivePoints.passiveReport;
            string relativePath = Path.Combine(relevaPath, Path.GetFileName(passivePath));

            string transPath = Path.Combine(Environment.CurrentDirectory, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(transPath));
            FileHelper.CopyFile(passivePath, transPath);


            if (!DateTime.TryParse(AppService.ResultTestsSelect().Find(o => o.name == Path.GetFileName(transPath))?.createTime, out DateTime time))
            {
                time = testStartTime;
            }
            t_result_links linkTestResults = new t_result_links()
            {
                id = Guid.NewGuid().ToString("N"),
                name = Path.GetFileName(transPath),
                result_id = testResultsId,
                type = 9,
                path = Path.GetDirectoryName(relativePath),
                create_time = time
            };
            AppService.ResultLinksInsert(linkTestResults);
        }

        /// <summary>
        /// Replaces the path-loss table of every open database with the list loaded by CheckFile,
        /// deleting before inserting. It stops at the first null entry or failed insert, so earlier
        /// databases may already hold the new table; with no databases open it reports success.
        /// </summary>
        private ReturnInfo OnWritePathloss()
        {
            foreach (var DB in DBObj.Values)
            {
                if (DB == null) return new ReturnInfo(false);
                DB.PathLossDelete();
                if (!DB.PathLossInsert(pathLosse))
                {
                    return new ReturnInfo(false);
                }
            }
            return new ReturnInfo();
        }

        #region test stage methods

        /// <summary>
        /// Needs Template, so CreateTemplate must run first. After all devices report connected,
        /// the meter registered for this template id must be of the expected meter interface, and
        /// its address is looked up in the equipment settings by device ID before connecting to it.
        /// </summary>
        public ReturnInfo CheckConnect()
        {
            ReturnInfo returnInfo = FactoryDevice.Factory.CheckAllDeviceConnect();
            if (!returnInfo.isOK) return returnInfo;
            IMeter meter = FactoryDevice.Factory.GetMeterWithTemplateID(Template.GetTemplateID());
            if (meter == null || !(meter is IAnritsu8000a))
                return new ReturnInfo(false, 0, "trans0579");
            MeterInfos meterInfo = CfgSetting.Setting.Equipment.meters.FirstOrDefault(i => i.deviceInfo.ID == meter.GetDeviceID());
            if (meterInfo == null)
                return new ReturnInfo(false, 903005, "Not found address where deviceID = " + meter.GetDeviceID());
            return meter.Connect(meterInfo.deviceInfo.Addr);


        }

        /// <summary>
        /// Collects the rb frequency of every enabled point, once per condition, and removes
        /// duplicates before asking VnaLoss for path loss at those frequencies; the list is kept in
        /// pathLosse for OnWritePathloss. The lowest and highest rb of all points, enabled or not,
        /// must lie within the first and last returned entries, otherwise error 300003 is returned.
        /// Exceptions, including one from an empty list, become a failed result with their message.
        /// </summary>
        public ReturnInfo CheckFile()
        {
            try
            {
                List<double> freqList = new List<double>();
                foreach (var testPoint in SaModel.publicPart.keyActivePoints.freqPoints)
                {
                    if (!testPoint.isEnabled) continue;
                    foreach (var condition in testPoint.conditions)
                    {
                        freqList.Add(testPoint.rb.Value);
                    }
                }

                freqList = freqList.Distinct().ToList();
                ReturnInfo returnInfo = VnaLoss.GetActiveFuzzyFreqLoss(SaModel.id, TestMode, freqList, out List<PathLoss> paramResults, out double passiveFreqScale);
                if (!returnInfo.isOK) return returnInfo;
                pathLosse = paramResults;

                if (SaModel.publicPart.keyActivePoints.freqPoints.OrderBy(p => p.rb).FirstOrDefault().rb < pathLosse.First().freq ||
                    SaModel.publicPart.keyActivePoints.freqPoints.OrderBy(p => p.rb).LastOrDefault().rb > pathLosse.Last().freq)
                {
                    return new ReturnInfo(false, 300003);
                }
                return new ReturnInfo();
            }
            catch (Exception exp)
            {
                return new ReturnInfo(false, 0, exp.Message);
            }
        }

        /// <summary>
        /// No hardware check is performed; this stage returns success every time.
        /// </summary>
        public ReturnInfo CheckHardware()
        {
            return new ReturnInfo();
        }

        public ReturnInfo CheckTemplate()
        {
            return CreateSequences();
        }

        /// <summary>
        /// Order matters: CreateTemplate sets SaModel and TestMode, which CheckConnect (through
        /// Template), CreateSequences and CheckFile all read. The first failing stage's result is
        /// returned unchanged and the remaining stages are skipped.
        /// </summary>
        public ReturnInfo TestCheck()
        {
            ReturnInfo returnInfo = CreateTemplate(templateContent);
            if (!returnInfo.isOK) { return returnInfo; }
            returnInfo = CheckConnect();
            if (!returnInfo.isOK) { return returnInfo; }
            returnInfo = CheckTemplate();
            if (!returnInfo.isOK) { return returnInfo; }
            returnInfo = CheckFile();
            if (!returnInfo.isOK) { return returnInfo; }
            returnInfo = CheckHardware();
            if (!returnInfo.isOK) { return returnInfo; }
            return new ReturnInfo();
        }

        /// <summary>
        /// Repeats CheckConnect and logs on success; IniLowerMachine calls it at the start of each
        /// run.
        /// </summary>
        public ReturnInfo ConnectAll()
        {
            ReturnInfo returnInfo = CheckConnect();
            if (!returnInfo.isOK) return returnInfo;

            LogHelper.Test(LogLevel.Info, "Complete ConnectAll");
            return new ReturnInfo();
        }

        /// <summary>
        /// Exceptions while releasing devices are reported as non-continuable and returned with the
        /// exception's function error code instead of being thrown.
        /// </summary>
        public ReturnInfo DisposeAll()
        {
            try
            {
                LogHelper.Test(LogLevel.Info, $"Start DisposeAll");
                ReturnInfo returnString = FactoryDevice.Factory.DisposeAllDeviceConnect();
                LogHelper.Test(LogLevel.Info, $"Complete DisposeAll");
                return returnString;
            }
            catch (Exception ex)
            {
                LogHelper.Test(LogLevel.Error, ex.ToString());
                TestException?.Invoke(new ExceptionArgs(TestID, ex.Message, false, TestMode, ex.GetFunctionErrorCode()));
                return new ReturnInfo(ex.GetFunctionErrorCode(), ex.Message);
            }
        }

        /// <summary>
        /// Runs on each return path of Launch. Status is read once here; that value decides in
        /// EndTest between saving and discarding results and is written back before the TestStatus
        /// event, so the event reports the status Finish started with. A failed positioner reset
        /// does not stop the rest of the teardown.
        /// </summary>
        public ReturnInfo Finish()
        {
            TestStatus status = Status;
            LogHelper.Test(LogLevel.Info, "Start Finish");
            ReturnInfo returnInfo = FactoryDevice.Factory.GetPositionController().Restart(-1);
            if (!returnInfo.isOK)
            {
                LogHelper.Test(LogLevel.Warn, "Reset:" + returnInfo.message);
            }


            LogHelper.Test(LogLevel.ToDo, "Turn OFF Signal");
            // The call is turned off before devices are disposed, and its result is not checked,
            // so teardown continues either way.
            FactoryDevice.Factory.GetMeterAnritsu8000A().TurnOffCall();
            DisposeAll();

            ReturnInfo endRet = EndTest(status);
            if (!endRet.isOK)
            {
                LogHelper.Test(LogLevel.Error, "EndTest:" + endRet.message);
            }

            // After EndTest, key values are calculated for each result file that still exists;
            // files removed on cancel or failure are skipped.
            foreach (t_test_results testResults in dicTestResults.Values)
            {
                string resultPath = Path.Combine(Environment.CurrentDirectory, testResults.path, testResults.name);
                if (File.Exists(resultPath))
                {
                    List<IResultModel> resultModels = new List<IResultModel>();
                    GtbDataFR1Sa gtbDataFR1Sa = new GtbDataFR1Sa(resultPath, false);
                    using (GtbService gtbService = new GtbService(resultPath))
                    {
                        KeyValueDataHelper.TryCalcKeyValue<ActiveKeyValueResultModel>(gtbService, gtbDataFR1Sa, out resultModels);
                    }
                }
            }
            Status = status;
            TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
            LogHelper.Test(LogLevel.Info, "Complete Finish");
            return endRet;
        }

        /// <summary>
        /// For Finish the metadata of each open database gets times and a mode code, the result
        /// records are set to state 2 (they were created with 1) and stored, and the passive report
        /// is attached when isRelevance is set. Cancel and Failed remove records and folders; any
        /// other status only shuts the test log.
        /// </summary>
        private ReturnInfo EndTest(TestStatus status)
        {
            ReturnInfo endRet = new ReturnInfo(true);
            DateTime endTime = DateTime.Now;
            switch (status)
            {
                case GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus.Finish:
                    // Times are converted to integers and the duration is their difference, so a
                    // run stamped 1000 to 1600 stores 600.
                    int startTime = TimeStampHelper.ConvertDateTimeInt(testStartTime);
                    int endInt = TimeStampHelper.ConvertDateTimeInt(endTime);
                    int totalSeconds = endInt - startTime;
                    if (DBObj.ContainsKey(TrpValue))
                        DBObj[TrpValue]?.MetaUpdate(startTime, endInt, totalSeconds, isRelevance ? 57346 : 57345);
                    if (DBObj.ContainsKey(TisValue))
                        DBObj[TisValue]?.MetaUpdate(startTime, endInt, totalSeconds, isRelevance ? 57348 : 57347);
                    if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                    {
                        dicTestResults[TrpValue].state = 2;
                        AppService.TestResultsInsert(dicTestResults[TrpValue]);
                        if (isRelevance)
                        {
                            AttachPassiveResult(Path.Combine(this.testBasePath, TrpValue.ToUpper(), "passive"), dicTestResults[TrpValue].id);
                        }
                    }
                    if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                    {
                        dicTestResults[TisValue].state = 2;
                        AppService.TestResultsInsert(dicTestResults[TisValue]);

                        if (isRelevance)
                        {
                            AttachPassiveResult(Path.Combine(this.testBasePath, TisValue.ToUpper(), "passive"), dicTestResults[TisValue].id);
                        }
                    }

                    // Path loss is written before the results because the result writers close the
                    // databases; a path-loss failure is reported but the results are still
                    // written.
                    if (!OnWritePathloss().isOK)
                    {
                        endRet = new ReturnInfo(false, 0, "Write pathloss error");
                    }
                    // Load combines results with the passive report, None writes the raw meter
                    // values, and any other pattern writes no results at all.
                    if (SaModel.publicPart.keyActivePoints.patternResult == "Load")
                    {
                        if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                            WirteLoadResultData(DBObj[TrpValue], trpRets, EnumModeType.TRP);
                        if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                            WirteLoadResultData(DBObj[TisValue], tisRets, EnumModeType.TIS);
                    }
                    else if (SaModel.publicPart.keyActivePoints.patternResult == "None")
                    {
                        if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                            WirteResultData(DBObj[TrpValue], trpRets);
                        if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                            WirteResultData(DBObj[TisValue], tisRets);

                    }
                    break;
                case GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus.Cancel:
                case GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus.Failed:
                    // Each open database's records are removed through CancelTest before the whole
                    // run folder is deleted.
                    if (DBObj.ContainsKey(TrpValue) && DBObj[TrpValue] != null)
                        CancelTest(dicTestResults[TrpValue], DBObj[TrpValue]);
                    if (DBObj.ContainsKey(TisValue) && DBObj[TisValue] != null)
                        CancelTest(dicTestResults[TisValue], DBObj[TisValue]);
                    if (Directory.Exists(testBasePath))
                        FileHelper.DeleteDirectory(testBasePath);
                    break;
            }
            LogHelper.ShutDownTestLog();
            return endRet;
        }

        /// <summary>
        /// Deletes the result record and its links, closes the database, then deletes the parent
        /// folder of the result path. Since testResults.path is the run folder plus TRP or TIS,
        /// that parent is the run folder itself, so cancelling one mode also removes the other
        /// mode's files.
        /// </summary>
        public void CancelTest(t_test_results testResults, GtbService gtbService)
        {
            t_test_results result = AppService.ResultTestsSelect().Find(p => p.id == testResults.id);
            string directory = Path.GetDirectoryName(Path.Combine(Environment.CurrentDirectory, testResults.path));
            AppService.TestResultsDelect(testResults.id);
            AppService.ResultLinksDelectWithResultID(testResults.id);
            LogHelper.ShutDownTestLog();
            gtbService.Close();
            if (Directory.Exists(directory)) FileHelper.DeleteDirectory(directory);
        }
        #endregion

        #region test flow methods

        /// <summary>
        /// 测试流程
        /// </summary>
        /// <returns></returns>
        public ReturnInfo Init()
        {
            // Configures the meter through InitNrEnv and resets the positioner. Meter failures
            // follow the TestException answer: no handler fails, an OK answer cancels and a non-OK
            // answer retries the whole configuration. A reset failure is reported as
            // non-continuable and returned at once; on success the point cursor goes back to the
            // first point.
            ReturnInfo returnInfo = new ReturnInfo();
            while (true)
            {
                try
                {
                    LogHelper.Test(LogLevel.Info, "Start IniMeter");
                    returnInfo = InitNrEnv();
                    if (!returnInfo.isOK)
                    {
                        LogHelper.Test(LogLevel.Error, "IniLowerMachine:" + returnInfo.message);
                        ReturnInfo choose = TestException?.Invoke(new ExceptionArgs(this.TestID, returnInfo.message, true, TestMode, returnInfo.errorCode));
                        if (choose == null)
                        {
                            LogHelper.Test(LogLevel.Error, "Test Error");
                            return new ReturnInfo(false, 0, "not exception procss");
                        }
                        else if (choose.isOK)
                        {
                            return new ReturnInfo(false, 0, "manual cancel");
                        }
                        else
                        {
                            continue;
                        }
                    }
                    LogHelper.Test(LogLevel.Info, "Complete IniMeter");
                    LogHelper.Test(LogLevel.Info, "Start ResetPosition");
                    returnInfo = FactoryDevice.Factory.GetPositionController().Restart(-1);
                    if (!returnInfo.isOK)
                    {
                        LogHelper.Test(LogLevel.Error, "Reset:" + returnInfo.message);
                        TestException?.Invoke(new ExceptionArgs(this.TestID, returnInfo.message, false, TestMode, returnInfo.errorCode));
                        return returnInfo;
                    }
                    break;
                }
                catch (Exception e)
                {
                    // Exceptions are offered to the handler with the fixed code 200000 and follow
                    // the same retry or cancel rule.
                    ReturnInfo choose = TestException?.Invoke(new ExceptionArgs(this.TestID, e.Message, true, TestMode, 200000));
                    if (choose == null)
                    {
                        LogHelper.Test(LogLevel.Error, "Test Error");
                        return new ReturnInfo(false, 0, e.Message);
                    }
                    else if (choose.isOK)
                    {
                        return new ReturnInfo(false, 0, e.Message);
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            this.TestPointPlace = 0;
            return new ReturnInfo();
        }

        /// <summary>
        /// 测试初始化
        /// </summary>
        /// <returns></returns>
        public ReturnInfo IniLowerMachine()
        {
            // Reconnects all devices and routes the switch. Only a TestMode of exactly TRP selects
            // the TRP link; TIS and a combined TRP and TIS mode both select the TIS link.
            LogHelper.Test(LogLevel.Info, "Start IniLowerMachine");
            ReturnInfo connect = ConnectAll();
            if (!connect.isOK)
            {
                LogHelper.Test(LogLevel.Error, $"ConnectAll:{connect.message}");
                TestException?.Invoke(new ExceptionArgs(this.TestID, connect.message, true, TestMode, connect.errorCode));
                return connect;
            }
            if (this.TestMode == EnumModeType.TRP)
                connect = FactoryDevice.Factory.GetSisoSwitch().SetSwitchLink(SisoSwitchTest.TRP);
            else
                connect = FactoryDevice.Factory.GetSisoSwitch().SetSwitchLink(SisoSwitchTest.TIS);
            if (!connect.isOK) return connect;
            LogHelper.Test(LogLevel.Info, "Complete ResetPosition");
            return new ReturnInfo(); ;
        }

        /// <summary>
        /// Sets polarization first, then moves turntable and antenna. The turntable angle depends
        /// on the direction configured for the turntable controller: 0 uses PhiTarget as is, any
        /// other value mirrors it, so 90 becomes 270 and 0 becomes 360.
        /// </summary>
        private ReturnInfo PositioningMovement(FR1SaSisoTestPoint testPoint)
        {
            ReturnInfo returnInfo = FactoryDevice.Factory.GetLinkControl().SetPolar(testPoint.PolarTarget);
            if (!returnInfo.isOK) return returnInfo;
            double turntable = 0;

            if (int.Parse(CfgSetting.Setting.Equipment.controllers.FirstOrDefault(i => i.deviceInfo.ID == FactoryDevice.Factory.GetTurntable().GetDeviceID()).extension.direction) == 0)
            {
                turntable = testPoint.PhiTarget;
            }
            else
            {
                turntable = 360 - testPoint.PhiTarget;
            }
            return FactoryDevice.Factory.GetPositionController().PositioningMovement(turntable, testPoint.ThetaTarget);
        }

        /// <summary>
        /// Runs schedule setup, measurement environment, signal on, a 2 second wait and reconnect
        /// as one unit. A failure at any step is reported and, unless the handler answers OK to
        /// cancel, the whole sequence restarts from the schedule setup; StartCall is issued only
        /// when isCall is true, the default.
        /// </summary>
        private ReturnInfo SetTestInfoToMeter(FR1SaSisoTestPoint testPoint, bool isCall = true)
        {
            ReturnInfo returnInfo = new ReturnInfo();
            LogHelper.Test(LogLevel.Info, $"Start set {testPoint.testType} test info to meter");
            IAnritsu8000aSA anritsu8000A = FactoryDevice.Factory.GetMeterAnritsu8000A();
            while (true)
            {
                returnInfo = SetNRScheduleType(testPoint.dlChannelNR);
                if (!returnInfo.isOK)
                {
                    ReturnInfo choose = TestErr(returnInfo.errorCode, $"Set schedule type error:{returnInfo.message} {{thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}");
                    if (choose.isOK)
                        return new ReturnInfo(false, 0, "Manually cancel");
                    continue;
                }

                // The environment count is fixed at 2 for both modes, independent of the point's
                // measureCount.
                returnInfo = testPoint.testType == EnumModeType.TIS ? SetTisEnv(2) : SetTrpEnv(2);
                if (!returnInfo.isOK)
                {
                    ReturnInfo choose = TestErr(returnInfo.errorCode, $"Set test environment error:{returnInfo.message} {{thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}");
                    if (choose.isOK)
                        return new ReturnInfo(false, 0, "Manually cancel");
                    continue;
                }

                LogHelper.Test(LogLevel.ToDo, "Turn ON Signal");
                returnInfo = anritsu8000A.TurnOnCall();
                if (!returnInfo.isOK)
                {
                    ReturnInfo choose = TestErr(returnInfo.errorCode, $"Turn ON Signal unsuccessful:{returnInfo.message} {{thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}");
                    if (choose.isOK)
                        return new ReturnInfo(false, 0, "Manually cancel");
                    continue;
                }

                CommonFunction.DoBusyWait(2000);

                LogHelper.Test(LogLevel.ToDo, "Connect DUT");
                returnInfo = anritsu8000A.Reconnect();

                if (!returnInfo.isOK)
                {
                    ReturnInfo choose = TestErr(returnInfo.errorCode, $"Connect dut unsuccessful:{returnInfo.message} {{thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}");
                    if (choose.isOK)
                        return new ReturnInfo(false, 0, "Manually cancel");
                    continue;
                }
                if (isCall)
                {
                    anritsu8000A.StartCall();
                }
                break;
            }
            return new ReturnInfo();
        }

        /// <summary>
        /// Reads measureCount values for one point, corrects them for attenuation, averages them,
        /// turns the average into an active result against the passive report and stores it in the
        /// mode's list. A failed read stops the loop; the handler then chooses cancel ("Manually
        /// cancel") or retry ("Continue").
        /// </summary>
        private ReturnInfo DataOutput(FR1SaSisoTestPoint testPoint)
        {
            double lossInSide = 0;
            double lossOutSide = 0;
            ReturnInfo returnInfo = new ReturnInfo();
            LogHelper.Test(LogLevel.Info, $"Start reading {testPoint.testType} data");
            IAnritsu8000aSA anritsu8000A = FactoryDevice.Factory.GetMeterAnritsu8000A();
            List<double> meterReadings = new List<double>();
            List<double> lstPowRead = new List<double>(testPoint.measureCount);
            int inputPowerdBm = 0;
            int outputPowerdBm = 0;
            inputPowerdBm = SaModel.publicPart._5gDefaultInputLevel.Value;
            outputPowerdBm = SaModel.publicPart._5gOutputLevel.Value;
            // measureCount is at least 1 because CreateSequences replaces zero or negative counts
            // with 1, so lstPowRead is not empty when the loop completes without a failed read.
            for (int i = 0; i < testPoint.measureCount; i++)
            {
                double dlMeterReading = 0;
                if (testPoint.testType == EnumModeType.TIS)
                {
                    // The maximum subframe count is passed as largePacket and the minimum as
                    // smallPacket, so the coarse pass of the search uses the smaller count; the
                    // template timeout is multiplied by 1000 on the way.
                    returnInfo = ReadEis(true, SaModel.publicPart.maximumnumberofsubframesforSearch.Value, SaModel.publicPart.minimumnumberofsubframesforSearch.Value, inputPowerdBm, outputPowerdBm,
                        SaModel.publicPart.searchStepSize.Value, SaModel.publicPart.searchPrecision.Value, SaModel.publicPart.measurementTimeout.Value * 1000, SaModel.publicPart.blerorTLRiskThreshold.Value,
                        SaModel.publicPart.blerorThroughputLoss.Value, out dlMeterReading, 3);
                }
                else
                {
                    returnInfo = ReadEirp(inputPowerdBm, outputPowerdBm, out dlMeterReading, 3);
                }

                lossInSide = SaModel.publicPart.ulAttenuation.Value;
                lossOutSide = SaModel.publicPart.dlAttenuation.Value;

                meterReadings.Add(dlMeterReading);
                // The uncorrected reading is kept before correction; the corrected value adds
                // dlAttenuation for TIS and subtracts ulAttenuation for TRP. Example: a TRP
                // reading of 20 with ulAttenuation 30 becomes -10.
                dlMeterReading += testPoint.testType != EnumModeType.TRP ? lossOutSide : -lossInSide;
                if (!returnInfo.isOK)
                {
                    break;
                }
                // A message on a successful read, such as the unreliable-result warning from
                // ReadEis, is logged and the value is still used.
                if (!returnInfo.message.IsNullOrWhiteSpace())
                {
                    LogHelper.Test(LogLevel.Error, $"MeterGetData({testPoint.testType}):{returnInfo.message} nrChannel:{testPoint.dlChannelNR},thetaTarget:{testPoint.ThetaTarget}, phiTarget:{testPoint.PhiTarget}}}");
                }
                lstPowRead.Add(dlMeterReading);
            }
            if (!returnInfo.isOK)
            {
                ReturnInfo choose = TestErr(returnInfo.errorCode, $"MeterGetData:{returnInfo.message} {{thetaTarger:{testPoint.ThetaTarget}, phiTarger:{testPoint.PhiTarget}}}");
                if (choose != null && choose.isOK)
                    return new ReturnInfo(false, 0, "Manually cancel");
                return new ReturnInfo(false, 0, "Continue");
            }
            else
            {
                LogHelper.Test(LogLevel.Info, $"Complete reading {testPoint.testType} data");
                double real = default(double), imaginary = default(double);

                // The corrected readings are averaged as they are, then converted to a real and
                // imaginary pair by Utils.ChangeLogPhaseToComplex; an invalid real part ends the
                // point with a failure that Launch treats as a retry.
                Utils.ChangeLogPhaseToComplex(ref real, ref imaginary, lstPowRead.Average());
                if (CommonFunction.IsInvalidMeasuredResult(real))
                {
                    return new ReturnInfo(false);
                }
                TestResultData testResult = new TestResultData();
                testResult.values = new List<double>();
                testResult.freq = testPoint.Freq;
                testResult.values.Add(real);
                testResult.values.Add(imaginary);
                testResult.phiAngle = testPoint.PhiTarget;
                testResult.thetaAngle = testPoint.ThetaTarget;
                testResult.polar = testPoint.PolarTarget;


                // The template text is parsed again to find the first frequency point whose rb
                // equals the point's Freq; its passive frequency goes to ActiveResultCalc together
                // with the passive report path.
                FrSaSisoAnritsu8000ADefalultModel model = TemplateBase.CreatNewModel(this.templateContent) as FrSaSisoAnritsu8000ADefalultModel;
                Dictionary<string, int> args = new Dictionary<string, int>();
                var freq = model.publicPart.keyActivePoints.freqPoints.Find(p => p.rb.Value == testPoint.Freq);
                double passiveFreq = freq.passive.Value;
                ActiveResultModel activeResult = ActiveResultCalc.CalcActiveResult(new ActiveCalcParam()
                {
                    activeId = SaModel.id,
                    passivePath = SaModel.publicPart.keyActivePoints.passiveReport,
                    testValue = testResult,
                    type = testPoint.testType,
                    passiveFreq = passiveFreq
                });
                // The stored meter reading is the average of the uncorrected values, and meterAtt
                // records the attenuation used: ulAttenuation for TRP, dlAttenuation for TIS.
                activeResult.meterReading = meterReadings.Average();
                activeResult.meterAtt = testPoint.testType == EnumModeType.TRP ? SaModel.publicPart.ulAttenuation.Value : SaModel.publicPart.dlAttenuation.Value;


                //计算校平值
                double lineFitR = default(double), LineFitI = default(double);
                // The calculated testResult is converted to a complex pair as well; this pair, not
                // the averaged measurement, is what the RawData event publishes.
                Utils.ChangeLogPhaseToComplex(ref lineFitR, ref LineFitI, activeResult.testResult);

                //非数
                if (CommonFunction.IsInvalidMeasuredResult(lineFitR))
                {
                    return new ReturnInfo(false);
                }

                testResult.values.Clear();
                testResult.values.Add(lineFitR);
                testResult.values.Add(LineFitI);
                OnRawData(testPoint, lineFitR, LineFitI);
                // The result lands in trpRets or tisRets by its direction; EndTest writes those
                // lists into the databases.
                return OnSaveRawData(activeResult);
            }
        }

        /// <summary>
        /// Reconnects the device and prefixes a failure message with the step name, so the handler
        /// sees which step failed.
        /// </summary>
        public ReturnInfo ConnectDUT()
        {
            LogHelper.Test(LogLevel.ToDo, "Try to ConnectDUT");
            ReturnInfo returnInfo = FactoryDevice.Factory.GetMeterAnritsu8000A().Reconnect();
            if (returnInfo.isOK)
            {
                LogHelper.Test(LogLevel.ToDo, $"ConnectDUT Success");
                return new ReturnInfo();
            }
            else
            {
                LogHelper.Test(LogLevel.ToDo, $"ConnectDUT Failing:{returnInfo.message}");
                returnInfo.message = $"ConnectDUT Failing:{returnInfo.message}";
                return returnInfo;
            }
        }

        /// <summary>
        /// Body of the worker thread. Each point passes through positioning, device reconnect,
        /// meter setup and reading, and the cursor advances only after a successful read, so every
        /// retry path repeats the same point. Each return path sets Status and calls Finish, which
        /// keeps results only when Status is Finish.
        /// </summary>
        public ReturnInfo Launch()
        {
            try
            {
                ReturnInfo returnInfo = IniLowerMachine();
                if (!returnInfo.isOK)
                {
                    Status = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus.Failed;
                    Finish();
                    return returnInfo;
                }
                returnInfo = Init();
                if (!returnInfo.isOK)
                {
                    Status = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus.Failed;
                    Finish();
                    return returnInfo;
                }
                FR1SaSisoTestPoint testPoint = MoveToNextTestPoint() as FR1SaSisoTestPoint;

                while (testPoint != null)
                {
                    ReturnInfo choose;
                    if (!(returnInfo = PositioningMovement(testPoint)).isOK)
                    {
                        // A positioning failure cancels the run when no handler is attached or the
                        // handler answers OK; otherwise the same point is retried after a 1 second
                        // wait.
                        choose = TestErr(returnInfo.errorCode, "PositioningMovement:" + returnInfo.message);
                        if (choose == null || choose.isOK)
                        {
                            Status = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus.Cancel;
                            Finish();
                            return returnInfo;
                        }
                        CommonFunction.DoBusyWait(1000);
                        continue;
                    }
                    if (!(returnInfo = ConnectDUT()).isOK)
                    {
                        choose = this.TestErr(returnInfo.errorCode, returnInfo.message);
                        if (!choose.isOK)
                        {
                            LogHelper.Test(LogLevel.Info, "Try to connect dut");
                            continue;
                        }
                        this.Status = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus.Cancel;
                        LogHelper.Test(LogLevel.Info, "Manual canel test");
                        this.Finish();
                        return returnInfo;
                    }
                    // A setup failure here ends the run as Failed: SetTestInfoToMeter already
                    // retries internally and returns failure only when the handler asked to
                    // cancel.
                    if (!SetTestInfoToMeter(testPoint).isOK)
                    {
                        Status = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus.Failed;
                        Finish();
                        return returnInfo;
                    }

                    // Only the "Manually cancel" message stops the run; "Continue", invalid values
                    // and save errors retry the same point after 1 second.
                    if (!(returnInfo = DataOutput(testPoint)).isOK)
                    {
                        if (returnInfo.message == "Manually cancel")
                        {
                            Status = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus.Cancel;
                            Finish();
                            return returnInfo;
                        }
                        CommonFunction.DoBusyWait(1000);
                        continue;
                    }
                    testPoint = MoveToNextTestPoint() as FR1SaSisoTestPoint;
                    CommonFunction.DoBusyWait(1000);
                }
                Status = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus.Finish;
                returnInfo = Finish();
                return returnInfo;

            }
            catch (ThreadAbortException)
            {
                // Cancel and EmergencyStop abort this thread; the abort arrives here, the run is
                // marked Cancel and Finish discards the partial results.
                LogHelper.Test(LogLevel.Info, "Manually cancel the test", LogDisplay.File);
                Status = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus.Cancel;
                this.Finish();
                return new ReturnInfo();
            }
            catch (Exception ex)
            {
                // Any other exception is logged, reported as non-continuable and ends the run as
                // Failed.
                LogHelper.Test(LogLevel.Error, ex.ToString());
                OnTestException(ex.Message, false, ex.GetFunctionErrorCode());
                Status = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus.Failed;
                this.Finish();
                return new ReturnInfo(false, ex.GetFunctionErrorCode(), ex.Message);
            }
        }

        #endregion

        #region consumer methods

        /// <summary>
        /// 创建测试流程
        /// </summary>
        /// <returns></returns>
        public ReturnInfo CreateSequences()
        {
            // Expands each enabled frequency point into one test point per condition and appends
            // them to TestSequences without clearing it first, so a second call adds duplicates.
            // TestMode is rebuilt by OR-ing the value parsed from each '&'-separated part of
            // testType, so "trp&tis" sets both flags.
            if (SaModel == null) return new ReturnInfo(false, 0, "Template not initialization");
            try
            {
                switch (this.SaModel.id)
                {
                    case "010009001":
                        EnumModeType mode = EnumModeType.NONE;
                        foreach (string s in SaModel.publicPart.testType.Split('&'))
                        {
                            mode |= s.ToLower().CastEnumStrToLower<EnumModeType>();
                        }
                        TestMode = mode;

                        // For the Load pattern the passive report must exist; isRelevance is then
                        // set so EndTest attaches the report to the results.
                        if (SaModel.publicPart.keyActivePoints.patternResult == "Load")
                        {
                            if (!File.Exists(SaModel.publicPart.keyActivePoints.passiveReport))
                            {
                                return new ReturnInfo(false, 400004, "trans0099");
                            }
                            isRelevance = true;
                        }
                        if (SaModel.publicPart.keyActivePoints == null)
                        {
                            return new ReturnInfo(false, 300000);
                        }
                        // gg counts the points kept so far and picks the downlink channel from
                        // rxValue by that count, so the n-th kept point uses rxValue[n] whatever
                        // its position in freqPoints; fewer rxValue rows than kept points throws,
                        // and the catch below reports it.
                        int gg = 0;
                        foreach (var testPoint in SaModel.publicPart.keyActivePoints.freqPoints)
                        {
                            if (!testPoint.isEnabled) continue;
                            // Direction filtering applies only when TestMode is exactly TRP or
                            // TIS; in a combined mode every enabled point is kept and its own
                            // direction decides its test type.
                            if (this.TestMode == EnumModeType.TRP && testPoint.direction.ToUpper() == "RX")
                            {
                                continue;
                            }
                            if (this.TestMode == EnumModeType.TIS && testPoint.direction.ToUpper() == "TX")
                            {
                                continue;
                            }
                            string nrChannel = SaModel.publicPart.frBand.rxValue[gg].chan;
                            gg++;
                            foreach (var condition in testPoint.conditions)
                            {
                                FR1SaSisoTestPoint meterTestRATypePoint = new FR1SaSisoTestPoint();

                                meterTestRATypePoint.dlChannelNR = int.Parse(nrChannel);
                                meterTestRATypePoint.Freq = testPoint.rb.Value;
                                // measureCount falls back to 1 when the template gives zero or a
                                // negative count.
                                meterTestRATypePoint.measureCount = SaModel.publicPart.keyActivePoints.measureCount > 0 ? SaModel.publicPart.keyActivePoints.measureCount : 1;
                                meterTestRATypePoint.PhiTarget = condition.turntableAngle.Value;
                                meterTestRATypePoint.ThetaTarget = condition.antennaAngle.Value;
                                // Polarization "phi" in any letter case maps to Polar.phi and any
                                // other text to Polar.theta; likewise only a direction of exactly
                                // "Tx" gives TRP, anything else TIS.
                                meterTestRATypePoint.PolarTarget = condition.antennaPolarization.ToLower() == "phi" ? Polar.phi : Polar.theta;
                                meterTestRATypePoint.testType = testPoint.direction == "Tx" ? EnumModeType.TRP : EnumModeType.TIS;

                                TestSequences.Add(meterTestRATypePoint);
                            }

                        }
                        break;
                    default:
                        LogHelper.DebugSys("Template Error");
                        return new ReturnInfo(false, 0, "template error in active createsequences");
                }
                // Filters that leave no points fail with 300000, the same code used for a missing
                // keyActivePoints.
                if (TestSequences.Count == 0)
                {
                    return new ReturnInfo(false, 300000);
                }
                return new ReturnInfo();
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, 0, $"createsequences error in active:" + ex.Message);
            }
        }
        /// <summary>
        /// 设置模板信息
        /// </summary>
        /// <param name="content">模板内容</param>
        /// <returns></returns>
        public ReturnInfo CreateTemplate(string content)
        {
            // Reads the id with the generic template parser, then parses the full model only for
            // the supported id. SaModel, TestMode and isRelevance are set just as CreateSequences
            // sets them, so TestCheck has them before CheckConnect and CheckFile run; a Load
            // pattern with a missing passive report fails here with code 0.
            templateContent = content;
            string id = GARDENOR.TelriTro.Base.Model.Base.TemplateBase.CreatNewModel(content).id;
            switch (id)
            {
                case "010009001":
                    SaModel = FrSaSisoAnritsu8000ADefalultModel.CreatNewModel(content);
                    break;
                default:
                    return new ReturnInfo(false, 0, "content is not active template content");
            }
            if (SaModel == null) return new ReturnInfo(false, 0, "content error");
            EnumModeType mode = EnumModeType.NONE;
            foreach (string s in SaModel.publicPart.testType.Split('&'))
            {
                mode |= s.ToLower().CastEnumStrToLower<EnumModeType>();
            }
            TestMode = mode;
            if (SaModel.publicPart.keyActivePoints.patternResult == "Load")
            {
                if (!File.Exists(SaModel.publicPart.keyActivePoints.passiveReport))
                {
                    return new ReturnInfo(false, 0, "trans0099");
                }
                isRelevance = true;
            }
            return new ReturnInfo();
        }

        /// <summary>
        /// Creates the report IDs and result files and rewinds the point cursor; it needs SaModel
        /// and TestMode, so TestCheck must have succeeded first.
        /// </summary>
        public ReturnInfo Initialized()
        {
            ReturnInfo returnInfo = InitFile();
            if (!returnInfo.isOK)
            {
                return returnInfo;
            }
            this.TestPointPlace = 0;
            return new ReturnInfo();
        }

        /// <summary>
        /// 初始化记录继续测试文件
        /// </summary>
        /// <param name="testID">测试ID</param>
        /// <returns></returns>
        public ReturnInfo InitiAnewTest(string testID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 初始化记录继续测试文件
        /// </summary>
        /// <param name="reportID">需要继续之前测试的reportID</param>
        /// <param name="testID">新测试的测试ID</param>
        public ReturnInfo InitiContinueTest(string reportID, string testID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 移动到下一个测试点
        /// </summary>
        /// <returns></returns>
        public ITestPoint MoveToNextTestPoint()
        {
            // Returns the point at TestPointPlace and then advances it, or null once every point
            // has been handed out. TestPointPlace starts at -1, so Init or Initialized must set it
            // to 0 first; with the initial value the list indexer receives -1 and throws.
            if (this.TestSequences.Count > TestPointPlace)
            {
                return this.TestSequences[TestPointPlace++];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 取消测试
        /// </summary>
        /// <returns></returns>
        public ReturnInfo Cancel()
        {
            // Tries repeatedly, 50 ms apart and for at most about 100 passes, to abort the worker.
            // When Abort throws and the worker is suspended, it is resumed so a later pass can
            // abort it. A worker that has already ended leaves worky at 100 and counts as a
            // successful cancel.
            if (testWorker == null) return new ReturnInfo(false);
            int worky = 100;
            while (testWorker.IsAlive && worky-- > 0)
            {
                try
                {
                    testWorker.Abort();
                    break;
                }
                catch (ThreadAbortException) { break; }
                catch (Exception)
                {
                    if ((testWorker.ThreadState & ThreadState.Suspended) == ThreadState.Suspended)
                    {
                        testWorker?.Resume();
                    }
                }
                CommonFunction.DoBusyWait(50);
            }
            if (worky != 0)
            {
                LogHelper.Test(LogLevel.Info, "PrcessCtrl:Cancel");
                Status = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus.Cancel;
            }
            return new ReturnInfo(worky != 0);
        }

        /// <summary>
        /// 测试急停
        /// </summary>
        /// <returns></returns>
        public ReturnInfo EmergencyStop()
        {
            // Sets EmergencyStop before aborting and keeps trying, 50 ms apart and with no limit,
            // until the worker is no longer alive or Abort returns; the status event is raised
            // afterwards with whatever Status holds at that moment.
            if (testWorker == null) return new ReturnInfo(false);
            Status = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus.EmergencyStop;
            while (testWorker.IsAlive)
            {
                try
                {
                    testWorker.Abort();
                    break;
                }
                catch (ThreadAbortException) { break; }
                catch (Exception)
                {
                    if ((testWorker.ThreadState & ThreadState.Suspended) == ThreadState.Suspended)
                    {
                        LogHelper.Test(LogLevel.Info, "PrcessCtrl:EmergencyStop");
                        testWorker?.Resume();
                    }
                }
                CommonFunction.DoBusyWait(50);
            }
            TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
            return new ReturnInfo();
        }

        /// <summary>
        /// 继续测试
        /// </summary>
        /// <returns></returns>
        public ReturnInfo Resume()
        {
            // Continues a worker paused by Suspend and reports Testing; calling it on a worker
            // that is not suspended makes Thread.Resume throw, which comes back as a failed result
            // with the exception message.
            try
            {
                if (testWorker == null) return new ReturnInfo(false);
                Status = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus.Testing;
                testWorker.Resume();
                LogHelper.Test(LogLevel.Info, "PrcessCtrl:Resume");
                TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                return new ReturnInfo();
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, 0, ex.Message);
            }
        }

        /// <summary>
        /// 开始测试
        /// </summary>
        /// <returns></returns>
        public ReturnInfo StartTest()
        {
            try
            {
                // The flag is set before Start and reset only in the worker's finally block, so
                // StartTest called again while Launch is running returns "Test was start". The
                // worker is a background thread, so it does not keep the process alive on exit.
                if (!isWorkerRun)
                {
                    testStartTime = DateTime.Now;
                    testWorker = new Thread(() => { try { Launch(); } finally { isWorkerRun = false; } });
                    testWorker.IsBackground = true;
                    isWorkerRun = true;
                    testWorker.Start();
                    Status = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus.Testing;
                    LogHelper.Test(LogLevel.Info, "PrcessCtrl:StartTest");
                    TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                    return new ReturnInfo();
                }
                return new ReturnInfo(false, 0, "Test was start");
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, 0, ex.Message);
            }
        }

        /// <summary>
        /// 挂起测试
        /// </summary>
        /// <returns></returns>
        public ReturnInfo Suspend()
        {
            // Pauses the worker wherever it is, including in the middle of a measurement, and
            // reports Pause; Resume continues it from the same place.
            try
            {
                if (testWorker == null) return new ReturnInfo(false);
                Status = GARDENOR.TelriTro.Base.Interface.ITestProcess.TestStatus.Pause;
                testWorker?.Suspend();
                LogHelper.Test(LogLevel.Info, "PrcessCtrl:Suspend");
                TestStatus?.Invoke(new EndArgs(Status, TestMode, TestID));
                return new ReturnInfo();
            }
            catch (Exception ex)
            {
                return new ReturnInfo(false, 0, ex.Message);
            }
        }



        /// <summary>
        /// Set by StartTest and again by InitTestProcess; it drives the folder and file names, the
        /// metadata times and the fallback time for passive report links.
        /// </summary>
        public DateTime testStartTime { get; private set; }

        public TestStatus Status { get; private set; }

        /// <summary>
        /// Angle lists are not provided by this process; reading either property throws
        /// NotSupportedException.
        /// </summary>
        public List<double> ThetaList => throw new NotSupportedException();

        public List<double> PhiList => throw new NotSupportedException();

        /// <summary>
        /// Null until CreateTemplate succeeds; CheckConnect reads the template id through it.
        /// </summary>
        public ITemplate Template => SaModel;

        #endregion
    }
}
