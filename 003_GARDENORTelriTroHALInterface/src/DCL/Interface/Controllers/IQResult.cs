namespace GARDENOR.TelriTro.HAL.Interface.DCL.Interface.Controllers
{
    /// <summary>
    /// 一个复数测量值 (线性实部, 虚部)
    /// </summary>
    public class IQResult
    {
        public double real;
        public double imaginary;

        public IQResult()
        {
        }

        public IQResult(double real, double imaginary)
        {
            this.real = real;
            this.imaginary = imaginary;
        }
    }
}
