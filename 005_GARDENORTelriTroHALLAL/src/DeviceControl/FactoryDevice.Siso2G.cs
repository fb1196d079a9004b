using System;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Anritsu.Anritsu8821c.Function;
using GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Meters.Meter.Cmw500.Function;

namespace GARDENOR.TelriTro.HAL.LAL.DeviceControl
{
    public partial class FactoryDevice
    {
        public ICmw500Gsm GetCmw500GsmFunction() => throw new NotImplementedException();
        public ICmw500Gprs GetCmw500GprsFunction() => throw new NotImplementedException();
        public ICmw500Egprs GetCmw500EgprsFunction() => throw new NotImplementedException();
        public ICmw500Cdma2k GetCmw500Cdma2kFunction() => throw new NotImplementedException();
        public IAnritsu8821cGsm GetAnritsu8821cGsmFunction() => throw new NotImplementedException();
        public IAnritsu8821cGprs GetAnritsu8821cGprsFunction() => throw new NotImplementedException();
        public IAnritsu8821cEgprs GetAnritsu8821cEgprsFunction() => throw new NotImplementedException();
        public IAnritsu8821cCdma2k GetAnritsu8821cCdma2kFunction() => throw new NotImplementedException();
    }
}
