/*
 * Searches for sets of four measured areas that may be used together. GetFourAreaCombination takes
 * three fixed areas and tries each listArea4 entry as the fourth. It packs each area's Item3 and
 * Item4 into one number to find shared directions, then requires different 90-degree band indices
 * of Item4 among the remaining areas. Finally it requires all four areas to differ once Item2 is
 * included. Accepted sets go into combination under a key that does not depend on order, while vs
 * and vs1 are shared scratch fields rewritten for each candidate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARDENOR.TelriTro.Algorithm.Common;
using GARDENOR.TelriTro.Base.Common.Attribute;
using GARDENOR.TelriTro.Base.Interface.ITestProcess;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers;

namespace GARDENOR.TelriTro.TestProcess.LteMimo
{
    /// <summary>
    /// LTE MIMO测试
    /// </summary>
    [TID("003007001")]
    public partial class LteMimoTest : IDataAction, ITestCheck, IDataBaseProcess, ITestFunction, ITestInformation,ITest,ITestProcessCtrl
    {        
        #region 快速测试项

        /// <summary>
        /// The three fixed areas come from the caller, and each listArea4 entry is tried as the
        /// fourth; an empty listArea4 adds nothing.
        /// </summary>
        private void GetFourAreaCombination(KeyValuePair<Tuple<double, Polar, double, double>, IQResult> element1,
            KeyValuePair<Tuple<double, Polar, double, double>, IQResult> element2,
            KeyValuePair<Tuple<double, Polar, double, double>, IQResult> element3)
        {
            // temp is passed by ref to GetDuplicateNumber and reused across candidates rather than
            // recreated.
            Dictionary<double, List<int>> temp = null;
            List<int> indexAvailable;
            foreach (var element4 in listArea4)
            {
                // All four positions start available for each candidate; duplicate groups remove
                // positions below.
                indexAvailable = new List<int> {0, 1, 2, 3};
                vs1[0][0] = element1.Key.Item3;
                vs1[0][1] = element1.Key.Item4;
                vs1[1][0] = element2.Key.Item3;
                vs1[1][1] = element2.Key.Item4;
                vs1[2][0] = element3.Key.Item3;
                vs1[2][1] = element3.Key.Item4;
                vs1[3][0] = element4.Key.Item3;
                vs1[3][1] = element4.Key.Item4;
                // Packs Item3 and Item4, each scaled by 10 and truncated, as (Item3*10 << 12) +
                // Item4*10. Item3 45.0 and Item4 90.0 give 450*4096 + 900 = 1844100. Item4*10 must
                // stay below 4096 so the two fields do not overlap.
                vs[0] = ((int) (vs1[0][0] * 10) << 12) + (int) (vs1[0][1] * 10);
                vs[1] = ((int) (vs1[1][0] * 10) << 12) + (int) (vs1[1][1] * 10);
                vs[2] = ((int) (vs1[2][0] * 10) << 12) + (int) (vs1[2][1] * 10);
                vs[3] = ((int) (vs1[3][0] * 10) << 12) + (int) (vs1[3][1] * 10);
                if (vs.ToList().GetDuplicateNumber(ref temp))
                {
                    var bj = false;
                    foreach (var i1 in temp)
                    {
                        // When duplicates are reported, any group in temp with more than two
                        // entries rejects this fourth area outright.
                        if (i1.Value.Count > 2)
                        {
                            bj = true;
                            break;
                        }
                        // A group of two keeps its first entry and drops the second from
                        // indexAvailable, so only one of two areas sharing a direction takes part
                        // in the band check.
                        for (int i2 = 1; i2 < i1.Value.Count; i2++) //验证同极化方向的区间有没有在相同的空间方向
                        {
                            indexAvailable.Remove(i1.Value[i2]);
                        }
                    }

                    if (bj) continue;
                }

                var a = new int[indexAvailable.Count];
                for (int i1 = 0; i1 < indexAvailable.Count; i1++)
                {
                    // Band index of Item4 for the remaining areas: 45 gives 0, 135 gives 1 and 270
                    // gives 3. Values in the same 90-wide band get the same index.
                    a[i1] = (int) (vs1[indexAvailable[i1]][1] / 90);
                }

                if (a.AllDifferent()) //验证不同极化方向的4个区间空间方向存不存在差90度的情况
                {
                    // Re-encodes with Item2 cast to int in bits 24 and up, so two areas with the
                    // same direction but different Item2 now differ. An Item3*10 of 4096 or more
                    // would spill into those bits.
                    vs[0] = ((int) element1.Key.Item2 << 24) + ((int) (element1.Key.Item3 * 10) << 12) +
                            (int) (element1.Key.Item4 * 10);
                    vs[1] = ((int) element2.Key.Item2 << 24) + ((int) (element2.Key.Item3 * 10) << 12) +
                            (int) (element2.Key.Item4 * 10);
                    vs[2] = ((int) element3.Key.Item2 << 24) + ((int) (element3.Key.Item3 * 10) << 12) +
                            (int) (element3.Key.Item4 * 10);
                    vs[3] = ((int) element4.Key.Item2 << 24) + ((int) (element4.Key.Item3 * 10) << 12) +
                            (int) (element4.Key.Item4 * 10);
                    if (vs.AllDifferent())
                    {
                        // Sorting before joining makes the key independent of area order, so the
                        // same four areas reached in another order match. The first array stored
                        // for a key is kept.
                        string key = string.Join(",", vs.OrderBy(v => v));
                        if (!combination.ContainsKey(key))
                        {
                            combination.Add(key, new[] {element1, element2, element3, element4});
                        }
                    }
                }
            }
        }
        #endregion
    }
}
