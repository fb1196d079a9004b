/*
 * Runs a two-instrument EN-DC setup as one meter: an LTE anchor cell and an NR cell, each an
 * Anritsu8000A session in its own field. Connect opens the LTE session first and opens NR only if
 * that succeeds. InitTemplate parses the template into model and configures both cells from its
 * public part. The schedule methods later read channel tables from that stored model, so
 * InitTemplate must run before them. Bring-up calls go LTE then NR, TurnOffCall goes NR then LTE,
 * and the measurement methods pick one cell through Cell, activate it and run retry loops on it.
 */
using System;
using System.Linq;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8821cAndAnritsu8000a;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8821cAndAnritsu8000a.Function;

namespace GARDENOR.TelriTro.HAL.DCL.Meters.Anritsu8821cAndAnritsu8000a
{
    /// <summary>
    /// Anritsu 5G NSA (EN-DC) 测试系统: MT8821C 上的 LTE 锚点小区与 MT8000A 上的 NR 小区, 各一个 GPIB 会话.
    /// 地址: Connect 的 address 为 MT8821C; MT8000A 的地址由构造 (设置文件) 或 Connect 的 other 给出.
    /// </summary>
    public class Anritsu8821cAndAnritsu8000a : IAnritsu8821cAndAnritsu8000a, IAr8820cAndAr8000aNsa
    {
        public const string DeviceID = "cdefd629432b42fc835e18f3974747c1";

        /// <summary>
        /// Both cells use the same driver class; which one is the LTE anchor and which is the NR
        /// cell is fixed only by these two fields and by Cell.
        /// </summary>
        private readonly Anritsu8000A.Anritsu8000A lte = new Anritsu8000A.Anritsu8000A();
        private readonly Anritsu8000A.Anritsu8000A nr = new Anritsu8000A.Anritsu8000A();

        /// <summary>
        /// MT8000A 的地址
        /// </summary>
        private string nrAddress;

        /// <summary>
        /// Set by InitTemplate and null until then; the schedule methods report a null model as an
        /// uninitialized template. A failed parse also leaves it null.
        /// </summary>
        private FrNsaSisoAnritsu8821C8000ADefalultModel model;

        /// <summary>
        /// The NR address may be null here and supplied later through the other argument of
        /// Connect.
        /// </summary>
        public Anritsu8821cAndAnritsu8000a(string nrAddress = null)
        {
            this.nrAddress = nrAddress;
        }

        public string GetDeviceID()
        {
            return DeviceID;
        }

        public bool ConnStandard
        {
            // True only when both sessions report the standard connected; the setter discards any
            // value.
            get { return lte.ConnStandard && nr.ConnStandard; }
            set { }
        }

        public ReturnInfo Connect(string address, int port = 0, object other = null)
        {
            // A non-null other replaces the stored NR address, through ToString, for this call and
            // later ones.
            if (other != null) nrAddress = other.ToString();
            ReturnInfo ret = lte.Connect(address);
            // NR is connected only after LTE succeeds; if LTE fails, its result is returned and NR
            // is not touched.
            return ret.isOK ? nr.Connect(nrAddress) : ret;
        }

        public ReturnInfo Dispose()
        {
            // Both sessions are disposed even if the first fails; an LTE failure takes precedence,
            // otherwise the NR result is returned.
            ReturnInfo ret = lte.Dispose();
            ReturnInfo nrRet = nr.Dispose();
            return ret.isOK ? nrRet : ret;
        }

        public ReturnInfo Initialize()
        {
            // Returns success without contacting either instrument; cell setup is done by
            // InitTemplate.
            return new ReturnInfo(true);
        }

        private Anritsu8000A.Anritsu8000A Cell(TypeOfTestNSA type)
        {
            // Any type other than LTE selects the NR cell.
            return type == TypeOfTestNSA.LTE ? lte : nr;
        }

        #region 小区设置
        public ReturnInfo InitTemplate(string templateContent)
        {
            // A template that fails to parse yields null, which replaces any earlier model, and is
            // reported as a content error.
            model = FrNsaSisoAnritsu8821C8000ADefalultModel.CreatNewModel(templateContent);
            if (model == null) return new ReturnInfo(false, 0, "content error");
            FrNsaSisoPublicPart part = model.publicPart;
            // LTE is configured first; if any of its steps fails, NR is left unconfigured.
            ReturnInfo ret = SetCell(lte, part._4gBand, part._4gDefaultInputLevel.Value, part._4gOutputLevel.Value, part.lteULAttenuation.Value, part.lteDLAttenuation.Value);
            if (!ret.isOK) return ret;
            ret = SetCell(nr, part.frBand, part._5gDefaultInputLevel.Value, part._5gOutputLevel.Value, part.nrULAttenuation.Value, part.nrDLAttenuation.Value);
            // The NR cell is switched to NSA mode after its setup, whatever that setup returned.
            nr.nRMode = FR5GMode.NSA;
            return ret;
        }

        /// <summary>
        /// 设置一个小区: 双工方式, 频段 ("Band3", "n78" 取其数字), 带宽, 外部损耗, 电平 (也作接通电平)
        /// </summary>
        private static ReturnInfo SetCell(Anritsu8000A.Anritsu8000A cell, Band band, int inputLevel, int outputLevel, double ulLoss, double dlLoss)
        {
            // The connect levels are stored before the steps run, so they stay set even if a later
            // step fails.
            cell.ConnectInputPower = inputLevel;
            cell.ConnectOutputPower = outputLevel;
            // Steps run in this order and stop at the first failure, whose result is returned. The
            // band number keeps only the digits of bandNum, so "Band3" gives 3 and "n78" gives 78;
            // a bandNum with no digits makes int.Parse throw.
            Func<ReturnInfo>[] steps =
            {
                cell.BeforeSetSignalInfo,
                () => cell.SetDuplexMode(band.duplexMode),
                () => cell.SetBand(int.Parse(new string(band.bandNum.Where(char.IsDigit).ToArray()))),
                () => cell.SetBandwidth(band.bandwidth.Value),
                () => cell.SetExtLoss(AnritsuRFOut.MAIN, ulLoss, dlLoss),
                () => cell.SetInputPower(inputLevel),
                () => cell.SetOutputPower(outputLevel),
            };
            foreach (Func<ReturnInfo> step in steps)
            {
                ReturnInfo ret = step();
                if (!ret.isOK) return ret;
            }
            // Reached only when all seven steps succeed.
            return new ReturnInfo();
        }

        public ReturnInfo SetLTEScheduleType(int dlChannel)
        {
            // The null-conditional turns a missing template into a null band, which
            // SetScheduleType reports as an error.
            return SetScheduleType(lte, model?.publicPart._4gBand, dlChannel);
        }

        public ReturnInfo SetNRScheduleType(int dlChannel)
        {
            return SetScheduleType(nr, model?.publicPart.frBand, dlChannel);
        }

        /// <summary>
        /// 设下行信道, 并按模板中该信道的设置设上下行 RB
        /// </summary>
        private static ReturnInfo SetScheduleType(Anritsu8000A.Anritsu8000A cell, Band band, int dlChannel)
        {
            if (band == null) return new ReturnInfo(false, 0, "Template not initialization");
            // An entry matches when its chan text parses as an integer equal to dlChannel; an
            // entry with non-numeric chan never matches.
            Predicate<BandValue> isChannel = v => int.TryParse(v.chan, out int channel) && channel == dlChannel;
            // The downlink table is searched first and the uplink table only if nothing matched.
            // The index found is then used for both tables, so the two tables must list channels
            // in the same order.
            int index = Array.FindIndex(band.rxValue, isChannel);
            if (index < 0) index = Array.FindIndex(band.txValue, isChannel);
            if (index < 0) return new ReturnInfo(false, 400001, "trans0114");
            cell.Active();
            // RB settings are applied only after the channel has been set successfully.
            ReturnInfo ret = cell.SetChannel5G(dlChannel, 0, 0);
            // Each RB step runs only if the previous result is OK, the table is long enough for
            // the index and that entry is enabled. For example, index 2 with a two-entry txValue
            // skips the uplink RB. Sizes and starts are parsed from text, so non-numeric values
            // throw.
            if (ret.isOK && band.rxValue.Length > index && band.rxValue[index].isEnabled)
                ret = cell.SetDlRB(int.Parse(band.rxValue[index].dlRBSize), int.Parse(band.rxValue[index].dlRBStart), null, 0, 0);
            if (ret.isOK && band.txValue.Length > index && band.txValue[index].isEnabled)
                ret = cell.SetUlRB(int.Parse(band.txValue[index].ulRBSize), int.Parse(band.txValue[index].ulRBStart), null, 0, 0);
            return ret;
        }

        public ReturnInfo SetTrpEnv(TypeOfTestNSA type, int count)
        {
            return Cell(type).SetTRPEnv(count);
        }

        public ReturnInfo SetTisEnv(TypeOfTestNSA type, int count)
        {
            return Cell(type).SetTISEnv(count, false);
        }
        #endregion

        #region 呼叫与测量
        /// <summary>
        /// 先开 LTE 锚点, 再开 NR
        /// </summary>
        public ReturnInfo TurnOnCall()
        {
            // NR is turned on only if the LTE anchor succeeded.
            ReturnInfo ret = lte.TurnOnCall();
            return ret.isOK ? nr.TurnOnCall() : ret;
        }

        public ReturnInfo TurnOffCall()
        {
            // Shutdown goes NR first, then LTE, and both run even if NR fails; an NR failure is
            // the result returned.
            ReturnInfo ret = nr.TurnOffCall();
            ReturnInfo lteRet = lte.TurnOffCall();
            return ret.isOK ? lteRet : ret;
        }

        public ReturnInfo StartCall()
        {
            // Same order and short-circuit as TurnOnCall.
            ReturnInfo ret = lte.StartCall();
            return ret.isOK ? nr.StartCall() : ret;
        }

        /// <summary>
        /// 接通 LTE 锚点, 再接通 NR 辅小区; 至多试 retryCount 次
        /// </summary>
        public ReturnInfo Reconnect(int retryCount)
        {
            // This value is returned unchanged when retryCount is zero or negative, because the
            // loop then never runs.
            ReturnInfo ret = new ReturnInfo(false, 0, "Connect DUT failed");
            while (retryCount-- > 0)
            {
                // Each attempt reconnects LTE and then NR, and an NR failure repeats both. With
                // retryCount 3 there are at most three reconnects of each, and the last attempt's
                // result is returned.
                ret = lte.Reconnect();
                if (ret.isOK) ret = nr.Reconnect();
                if (ret.isOK) break;
            }
            return ret;
        }

        /// <summary>
        /// 读所测链路的 EIRP, 失败时重读, 至多 retryCount 次
        /// </summary>
        public ReturnInfo ReadEirp(TypeOfTestNSA type, int inputPower, int outputPower, ref double eirp, int retryCount)
        {
            Anritsu8000A.Anritsu8000A cell = Cell(type);
            // The cell is activated once, before all read attempts.
            cell.Active();
            while (retryCount-- > 0)
            {
                if (cell.ReadEirp(inputPower, outputPower, ref eirp).isOK) return new ReturnInfo();
                // Each failed read sets eirp to NaN. With retryCount 0 or less, no read is made
                // and eirp keeps its input value.
                eirp = double.NaN;
            }
            return new ReturnInfo(false, 0, "ReadEirp error");
        }

        /// <summary>
        /// 所测链路的 EIS: 从 testPower 起以 maxStep 粗搜 (smallPacket 个子帧, 判据 riskThreshold),
        /// 到误块率超出后回到最后一个满足判据的电平之上一步, 以 minStep 细搜 (largePacket 个子帧, 判据 threshold); 结果为最后一个满足判据的电平.
        /// isTrigger (模板 triggerLTE): 每轮搜索前经 LTE 锚点重新接通 (Reconnect), 否则只接通所测链路.
        /// </summary>
        public ReturnInfo ReadEis(TypeOfTestNSA type, bool isTrigger, int largePacket, int smallPacket, int inputPower, int testPower,
            double maxStep, double minStep, int timeout, double riskThreshold, double threshold, ref double eis, int retryCount)
        {
            Anritsu8000A.Anritsu8000A cell = Cell(type);
            cell.Active();
            // The search starts in coarse mode; after the first crossing it switches once to
            // minStep, largePacket and threshold.
            int packet = smallPacket;
            double step = maxStep, risk = riskThreshold;
            double level = testPower;
            while (true)
            {
                // Every round, coarse and fine, begins with a reconnect; a failed reconnect ends
                // the search with eis set to NaN.
                ReturnInfo ret = isTrigger ? Reconnect(retryCount) : cell.Reconnect();
                if (!ret.isOK)
                {
                    eis = double.NaN;
                    return ret;
                }
                double bler = 0;
                // Steps down while BLER stays within the current limit. level is lowered after
                // every reading, including the one that exceeds the limit, so on exit level is one
                // step below the failing level.
                while (ret.isOK && bler <= risk)
                {
                    bler = double.NaN;
                    // Makes up to retryCount reads at the same level and reactivates the cell
                    // after each failure. If all of them fail, bler is left NaN for the check
                    // below.
                    for (int retry = retryCount; retry > 0; retry--)
                    {
                        ret = cell.ReadBLER(packet, true, timeout, inputPower, level, ref bler);
                        LogHelper.Test(LogLevel.Info, $"{type} power:{level:0.##}(packet:{packet}):: BLER:{bler:0.##}%");
                        if (ret.isOK) break;
                        bler = double.NaN;
                        cell.Active();
                    }
                    if (CommonFunction.IsInvalidMeasuredResult(bler))
                    {
                        eis = double.NaN;
                        return new ReturnInfo(false, 0, "ReadEis error");
                    }
                    level -= step;
                }
                // This is an exact comparison that is true in the fine round, once step has been
                // set to minStep. If maxStep already equals minStep, the coarse round ends the
                // search itself, using smallPacket and riskThreshold.
                if (step == minStep)
                {
                    // level is one step below the failing level, so two steps up is the last level
                    // that passed. With minStep 0.5, if -82.5 fails, level ends at -83 and eis =
                    // -82.
                    eis = level + step * 2;
                    cell.OptimizePage();
                    // A result at or above testPower means no fine step below the start passed,
                    // for example when the first fine reading already failed. It is still returned
                    // as success, with a message.
                    return new ReturnInfo(true, 0, eis >= testPower ? "result is unreliable" : string.Empty);
                }
                // Restarts one coarse step above the last pass. With testPower -80 and maxStep 2,
                // passing -80 and -82 and failing -84 leaves level at -86, and -86 + 6 = -80.
                level += step * 3;
                step = minStep;
                packet = largePacket;
                risk = threshold;
            }
        }
        #endregion
    }
}
