namespace GARDENOR.TelriTro.HAL.Interface.DCL.Model
{
    /// <summary>
    /// UXM LTE UE 嵌入式功率测量结果 (主/副接收功率及相位)
    /// </summary>
    public class LTEActiveData
    {
        public double PARcv;
        public double SARcv;
        public double PSARPhase;
        public double Interval;
        public int Symbol;
    }
}
