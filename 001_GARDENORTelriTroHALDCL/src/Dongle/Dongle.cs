/*
 * Reads feature licence data through BitDog and publishes it: the constructor starts a background
 * thread that calls GetAuthorityInfo every 12 seconds and raises Authority with a success flag and
 * the list built. GetAuthorityInfo pairs each feature ID from ScanModule with its remaining days
 * and time-based flag by position, skips IDs not defined in AuthorityFunName.EnumName, and turns
 * the rest into AuthorityInfo entries with start and end dates. GetInstance hands out one shared
 * object behind a double-checked lock.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using GARDENOR.Secure_Lyra;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace GARDENOR.TelriTro.HAL.DCL.Dongle
{
    public class Dongle : IDongle
    {

        private static readonly object obj = new object();
        private static Dongle instance;
        /// <summary>
        /// The outer null test avoids taking the lock once the instance exists; the inner one stops
        /// two threads that both passed the outer test from each creating an instance.
        /// </summary>
        public static Dongle GetInstance()
        {
            if (instance == null)
            {
                lock (obj)
                {
                    if (instance == null)
                    {
                        instance = new Dongle();
                    }
                }
            }

            return instance;
        }

        /// <summary>
        /// Raised on the polling thread; handlers run there synchronously and delay the next poll
        /// until they return.
        /// </summary>
        public event Action<AuthorityEventArgs> Authority;

        public Dongle()
        {
            // Polling begins at once, so the first event can fire before any handler is attached
            // and is then dropped by the null-conditional call.
            Start();
        }

        private void Start()
        {
            Thread thread = new Thread(CheckDongle);
            // Background thread, so its endless loop does not keep the process alive on exit.
            thread.IsBackground = true;
            thread.Start();
        }
        private void CheckDongle()
        {
            while (true)
            {
                ReturnInfo ret = GetAuthorityInfo(out List<AuthorityInfo> Infos);
                // On failure the event still carries the list, which may be empty or hold the
                // entries built before the scan stopped.
                if (Infos == null || !ret.isOK)
                {
                    Authority?.Invoke(new AuthorityEventArgs(false, Infos));
                }
                else
                {
                    Authority?.Invoke(new AuthorityEventArgs(true, Infos));
                }
                Thread.Sleep(1000 * 12);
            }
        }

        /// <summary>
        /// 扫描加密狗里的所有
        /// </summary>
        /// <returns></returns>
        private static List<int> ScanModule(out List<double?> remainingDays, out List<bool> listBoolexp)
        {
            remainingDays = null;
            var fIDList = BitDog.GetAllFID(out listBoolexp); // 获取支持的功能列表

            if (fIDList == null)
                return fIDList;
            var leftDaysList = BitDog.GetFtrLeftDays(fIDList); // 剩余天数

            // If either BitDog call yields null, the caller gets a null ID list or null days and
            // GetAuthorityInfo reports failure.
            if (leftDaysList == null)
                return null;
            remainingDays = leftDaysList;

            return fIDList;
        }

        public ReturnInfo GetAuthorityInfo(out List<AuthorityInfo> listInfo)
        {
            DateTime dt = default(DateTime);
            listInfo = new List<AuthorityInfo>();

            var fIDList = ScanModule(out List<double?> remainingDays, out List<bool> listBoolexp);
            if (fIDList != null && remainingDays != null && listBoolexp != null)
            {
                for (int i = 0; i < fIDList.Count; ++i)
                {
                    // The three lists are matched by position; iteration stops at the shortest, so
                    // IDs without days or flags are ignored.
                    if (i >= remainingDays?.Count || i >= listBoolexp.Count)
                        break;

                    var fID = fIDList[i];
                    var remainingDay = remainingDays[i];
                    bool bIsTimeBasedlicense = listBoolexp[i];

                    // Unknown feature IDs are skipped rather than failing the whole scan.
                    if (!Enum.IsDefined(typeof(AuthorityFunName.EnumName), fID))
                    {
                        continue;
                    }
                    AuthorityFunName.EnumName fName = (AuthorityFunName.EnumName)fID;

                    try
                    {
                        DateTime curTime = DateTime.Now;
                        DateTime maxTime = curTime;
                        // For time-based licences both dates stay at today; otherwise the start is
                        // read per feature and the end is start plus remaining days, e.g. start
                        // day D with 30 days left gives D+30, and a null day count gives an end
                        // equal to the start.
                        if (!bIsTimeBasedlicense)
                        {
                            bool ret = BitDog.ReadTime(fID, ref dt);
                            if (!ret)
                            {
                                // A failed time read drops only this feature; the scan can still
                                // report success.
                                continue;
                            }
                            curTime = TimeZone.CurrentTimeZone.ToLocalTime(dt);
                            maxTime = curTime.AddDays(remainingDay.GetValueOrDefault());
                        }

                        // bIsOverTime carries the time-based flag as read, and every entry added
                        // here is marked enabled.
                        var authorityInfo = new AuthorityInfo
                        {
                            functionName = fName,
                            curTime = curTime.ToString("yyyy.MM.dd"),
                            endTime = maxTime.ToString("yyyy.MM.dd"),
                            bIsOverTime = bIsTimeBasedlicense,
                            bIsEnable = true,
                        };
                        listInfo.Add(authorityInfo);
                    }
                    catch (Exception e)
                    {
                        LogHelper.DebugSys(string.Format("dongle has error, featureId: {0}, exception: {1}", fID, e), LogDisplay.onlyInFile);
                        // An exception ends the whole scan with failure; entries added before it
                        // stay in listInfo for the caller.
                        return new ReturnInfo(false, 0, null);
                    }

                }
                return new ReturnInfo(true, 0, null);
            }
            else
                return new ReturnInfo(false, 0, null);
        }


    }
}
