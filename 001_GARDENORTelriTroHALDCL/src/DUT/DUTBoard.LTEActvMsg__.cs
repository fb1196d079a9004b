
/*
 * Byte codes that tag LTE activation message kinds, with mask and magic values.
 */
namespace GARDENOR.TelriTro.HAL.DCL.DUT
{
    public enum LTEActvMsgType : byte
    {
        REQ = 0x0,
        AIR = 0x1,
        CFG = 0x02,
        ERR = 0x03,
        MASK = 0xff,
        MAGIC = 0xa5
    }
}
