// Stand-in for NB.Common, the older name of RALRITIA.Common (the vendor's library is not available):
// each class forwards to its RALRITIA.Common namesake.
namespace NB.Common
{
    public static class Logger
    {
        public static RALRITIA.Common.Logger Default
        {
            get { return RALRITIA.Common.Logger.Default; }
        }
    }

    public static class PathHelper
    {
        public static string AppDataPath
        {
            get { return RALRITIA.Common.PathHelper.AppDataPath; }
        }
    }

    public static class StringHelper
    {
        public static bool IsNullOrWhiteSpace(string value)
        {
            return RALRITIA.Common.StringHelper.IsNullOrWhiteSpace(value);
        }
    }

    public static class UtilityHelper
    {
        public static void VisitLink(string url)
        {
            RALRITIA.Common.UtilityHelper.VisitLink(url);
        }

        public static bool IsOccupied(string path)
        {
            return RALRITIA.Common.UtilityHelper.IsOccupied(path);
        }

        public static string GetFileMD5(string fileName)
        {
            return RALRITIA.Common.UtilityHelper.GetFileMD5(fileName);
        }

        public static bool DoubleEqual(double a, double b, double tolerance)
        {
            return RALRITIA.Common.UtilityHelper.DoubleEqual(a, b, tolerance);
        }

        public static bool DoubleLessEqual(double a, double b, double tolerance)
        {
            return RALRITIA.Common.UtilityHelper.DoubleLessEqual(a, b, tolerance);
        }

        public static bool DoubleLargerEqual(double a, double b, double tolerance)
        {
            return RALRITIA.Common.UtilityHelper.DoubleLargerEqual(a, b, tolerance);
        }
    }
}
