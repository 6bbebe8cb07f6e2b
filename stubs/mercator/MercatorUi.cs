// Stand-in for MercatorUi.dll: the updater builds Main with its third public constructor.
namespace MercatorUi
{
    public class Main
    {
        public string MainDir;
        public string Dossier;

        public Main()
        {
        }

        public Main(string mainDir)
        {
            MainDir = mainDir;
        }

        public Main(string mainDir, string dossier, string login, string password, object options)
        {
            MainDir = mainDir;
            Dossier = dossier;
        }
    }
}
