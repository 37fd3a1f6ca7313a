// The common library's numbered text messages: message n is "C" + n in the project's string table.
namespace Ldcommon
{
    public static class Ensbllglobals
    {
        public static string gltextmsg(int tnNumber) => zalvolin.Properties.Resources.ResourceManager.GetString("C" + tnNumber.ToString());
    }
}
