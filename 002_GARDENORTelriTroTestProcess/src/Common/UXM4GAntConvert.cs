/*
 * Exports one frequency's measured pattern from a GTB database file to a text ANT file. ToAntFile
 * picks the template frequency nearest the requested one and reads the stored YAML template to set
 * the header's angle ranges. It then loads that frequency's result rows and pairs consecutive rows
 * into H and V values per angle. The header fields are written first between parameter markers,
 * followed by one tab-separated line per angle.
 */
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.Base;
using GARDENOR.TelriTro.Base.Model;
using GARDENOR.TelriTro.Base.Model.Base;
using GARDENOR.TelriTro.Dao.Gtb;
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.Common.Model;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARDENOR.TelriTro.TestProcess.Common
{
    /// <summary>
    /// UXM80指定频点ANT文件头
    /// </summary>
    public class UXM4GAntHead
    {
        public string format = "free";

        /// <summary>
        /// These angle defaults are replaced in ToAntFile by the template's range start, stop and
        /// step values.
        /// </summary>
        public double phi_min = 0;
        public double phi_max = 360;
        public double phi_inc = 30;

        public double theta_min = 30;
        public double theta_max = 150;
        public double theta_inc = 30;

        public string complex = string.Empty;

        public string mag_phase = string.Empty;

        public string pattern = "gain";

        public string magnitude = "dB";
        public string phase = "degrees";
        public string direction= "degrees";

        public string polarization = "theta_phi"; //极化模式：直线极化、线性极化theta_phi
    }

    /// <summary>
    /// UXM80指定频点ANT测量数据
    /// </summary>
    public class UXM4GAntData
    {
        public double theta; //列度数

        public double phi; //行度数
        public double gainH;
        public double gainV;

        public double phaseH;
        public double phaseV;

    }
    public class UXM4GAntConvert
    {
        public static ReturnInfo ToAntFile(uint antNumber,double freq, string dbFilePath, string outputFileName)
        {
            // A missing database file is rejected with code 400000 before anything is opened.
            if (!System.IO.File.Exists(dbFilePath))
                return new ReturnInfo(false, 400000, "File not found");

            double gainH, gainV;
            double phaseH, phaseV;
            // The service is declared outside the try block so the finally block can close it.
            GtbService gtbService = null;
            try
            {
                var gtbData = Algorithm.GtbManage.GtbDataFactory.CreateInstance(dbFilePath);
                // This picks the template frequency closest to the request; for example, with 2400
                // and 2450 a request of 2430 gives 2450. OrderBy is stable, so on a tie the
                // earlier list entry wins. An empty list makes First throw, which is caught as
                // 901000.
                double fre = gtbData.TemplateModel.Freqs.OrderBy(i => Math.Abs(i - freq)).First();
                using (gtbService = new GtbService(dbFilePath))
                {
                    var ret = gtbService.MetaSelect().Find(i => i.name == "template");
                    if (ret == null)
                        return new ReturnInfo(false, 400000, "File error");

                    if (ret.value.IsNullOrWhiteSpace())
                        return new ReturnInfo(false, 400000, "File error");

                    var temlate = YamlHelper.Deserializer<PassiveBaseModel>(ret.value);

                    // Each range value is a nullable read with .Value, so a missing start, stop or
                    // step throws and is caught as 901000.
                    UXM4GAntHead uxmAntHead = new UXM4GAntHead() {
                         phi_min = temlate.publicPart.range.phi.start.Value, phi_max = temlate.publicPart.range.phi.stop.Value, phi_inc= temlate.publicPart.range.phi.step.Value,
                         theta_min = temlate.publicPart.range.theta.start.Value, theta_max= temlate.publicPart.range.theta.stop.Value, theta_inc = temlate.publicPart.range.theta.step.Value
                    };

                    var dicTestData = gtbService.ResultsSelect(new Dictionary<string, int>() { { "freq", (int)Math.Round(fre * gtbData.MetaModel.FreqScale) } });

                    if (dicTestData == null)
                        return new ReturnInfo(false, 400000, "Data error");

                    // At least two rows are required, since one H/V pair needs two.
                    if (dicTestData.Count < 2)
                        return new ReturnInfo(false, 400000, "Data error");

                    // Each OrderBy sorts the whole sequence again, so the last sort key is the
                    // main one. Rows end up ordered by theta, then phi, then polarization
                    // descending, and the two polarizations of one angle are adjacent.
                    var data = dicTestData.OrderByDescending(i => i.Key.Item2).OrderBy(i => i.Key.Item4).OrderBy(i => i.Key.Item3).ToDictionary(i => i.Key, i => i.Value);
                    List<UXM4GAntData> uxmAntDatas = new List<UXM4GAntData>();
                    UXM4GAntData uxmData = null;
                    int index = 0;
                    foreach (var item in data)
                    {
                        // Even positions start a new record with the H values, and odd positions
                        // add the V values and store the record. With an odd row count, the last
                        // half-filled record is never added.
                        if ((index & 1) == 0)
                        {
                            uxmData = new UXM4GAntData();
                            uxmData.theta = item.Key.Item3;
                            uxmData.phi = item.Key.Item4;

                            Utils.ChangeComplexToLogPhase(item.Value.real, item.Value.imaginary, out gainH, out phaseH);
                            uxmData.gainH = gainH;
                            // The phase is kept only for more than one antenna, and as an absolute
                            // value; for example, -45 becomes 45. A single antenna writes 0.
                            uxmData.phaseH = antNumber > 1 ? Math.Abs(phaseH) : 0;
                        }
                        else
                        {
                            Utils.ChangeComplexToLogPhase(item.Value.real, item.Value.imaginary, out gainV, out phaseV);
                            uxmData.gainV = gainV;
                            uxmData.phaseV = antNumber > 1 ? Math.Abs(phaseV) : 0;
                            uxmAntDatas.Add(uxmData);
                        }

                        index++;
                    }

                    data.Clear();

                    List<string> writeData = new List<string>();
                    writeData.Add("begin_<parameters>");
                    // Each field of the header object becomes one "name value" line.
                    var nameValues = CommonFunction.GetNameValue(uxmAntHead);
                    foreach (var item in nameValues)
                    {
                        writeData.Add(item.Key + " " + item.Value);
                    }
                    writeData.Add("end_<parameters>");

                    uxmAntDatas.ForEach(i =>
                    {
                        // Every number is written in scientific notation with eight decimals; for
                        // example, 30 becomes 3.00000000E+001. Each line ends with a trailing tab.
                        writeData.Add(string.Format("{0:E8}\t{1:E8}\t{2:E8}\t{3:E8}\t{4:E8}\t{5:E8}\t", i.theta, i.phi, i.gainH, i.gainV, i.phaseH, i.phaseV));
                    });

                    // Any existing output file is overwritten.
                    System.IO.File.WriteAllLines(outputFileName, writeData);

                }

                return new ReturnInfo(true);
            }
            catch (Exception ex)
            {              
                // Thrown errors use code 901000, while checks on file and data use 400000.
                return new ReturnInfo(false, 901000, ex.Message);
            }
            finally
            {
                gtbService?.Close();
            }

            
        }
    }
}
