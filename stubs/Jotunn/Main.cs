// Stands in for Jotunn's plug-in class: only the GUID other plug-ins name as their dependency.
namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}
