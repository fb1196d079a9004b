/*
 * Supplies a fixed licence set through the same IDongle members as the key reader. The constructor
 * builds one AuthorityInfo per AuthorityFunName.EnumName value except 999, each with a fixed
 * far-off end date, and then starts a background loop that raises Authority with success every 12
 * seconds. GetAuthorityInfo returns fresh copies stamped with today's date and recomputes the
 * expired and enabled flags from each stored end date, while the event passes the stored list
 * itself.
 */
using GARDENOR.TelriTro.HAL.Interface.Common;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface;
using GARDENOR.TelriTro.HAL.Interface.DCL.Model;
using GARDENOR.Secure_Lyra;
using System;
using System.Collections.Generic;
using System.Threading;

namespace GARDENOR.TelriTro.HAL.DCL.Dongle
{
    public class DongleSimulator : IDongle
    {
        private static readonly object obj = new object();
        private static DongleSimulator instance;
        public static DongleSimulator GetInstance()
        {
            if (instance == null)
            {
                lock (obj)
                {
                    if (instance == null)
                    {
                        instance = new DongleSimulator();
                    }
                }
            }
            return instance;
        }
        public event Action<AuthorityEventArgs> Authority;

        private List<AuthorityInfo> AuthorityInfos = new List<AuthorityInfo>();
        public DongleSimulator()
        {
            var enumValues = Enum.GetValues(typeof(AuthorityFunName.EnumName));

            foreach (AuthorityFunName.EnumName enumValue in enumValues)
            {
                // Value 999 gets no entry, so it never appears in the event list or in
                // GetAuthorityInfo results.
                if ((int)enumValue == 999)
                    continue;

                var info = new AuthorityInfo
                {
                    functionName = enumValue,
                    endTime = new DateTime(2099, 12, 31).ToString("yyyy-MM-dd"),
                    curTime = DateTime.Now.ToString("yyyy-MM-dd"),
                    bIsOverTime = false,
                    bIsEnable = true,
                };
                AuthorityInfos.Add(info);
            }
            Start();
        }

        private void Start()
        {
            Thread thread = new Thread(CheckDongle);
            thread.IsBackground = true;
            thread.Start();
        }
        private void CheckDongle()
        {
            while (true)
            {
                // The same list object goes out on every tick, so a handler that changes it alters
                // what later events and GetAuthorityInfo see.
                Authority?.Invoke(new AuthorityEventArgs(true, AuthorityInfos));

                Thread.Sleep(1000 * 12);
            }
        }

        public ReturnInfo GetAuthorityInfo(out List<AuthorityInfo> listInfo)
        {
            List<AuthorityInfo> Infos = new List<AuthorityInfo>();
            AuthorityInfos?.ForEach(i =>
            {
                AuthorityInfo authority = new AuthorityInfo();
                authority.functionName = i.functionName;
                authority.endTime = i.endTime;
                authority.curTime = DateTime.Now.ToString("yyyy-MM-dd");
                // Both flags compare whole dates: when the end date equals today neither is set,
                // and an end date of tomorrow gives enabled true and overtime false.
                authority.bIsOverTime = DateTime.Parse(i.endTime) < DateTime.Parse(authority.curTime);
                authority.bIsEnable = DateTime.Parse(i.endTime) > DateTime.Parse(authority.curTime);
                Infos.Add(authority);
            });
            listInfo = Infos;
            return new ReturnInfo(true, 0, null);
        }
    }
}
