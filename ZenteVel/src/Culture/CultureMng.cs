namespace ZenteVel.Culture
{
    /// <summary>
    /// Holds the culture factory of the program.
    /// </summary>
    public class CultureMng
    {
        private static readonly CultureMng _Singleton = new CultureMng();
        private readonly CultureFactory _Factory = new CultureFactory();

        public static CultureMng Get()
        {
            return _Singleton;
        }

        public CultureFactory Factory()
        {
            return _Factory;
        }
    }
}
