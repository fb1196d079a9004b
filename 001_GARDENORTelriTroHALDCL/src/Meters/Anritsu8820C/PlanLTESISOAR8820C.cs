/*
 * Empty placeholder class whose only member is a parameterless constructor.
 */
namespace GARDENOR.TelriTro.HAL.DCL.Meters.Anritsu8820C
{
    public class PlanLTESISOAR8820C
    {
        public PlanLTESISOAR8820C()
        {
        }
    }
}
