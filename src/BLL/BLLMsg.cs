// The business layer's numbered messages: message n is "C" + n in the project's string table.
namespace BLL
{
    public static class BLLMsg
    {
        public static string getMsg(int tnNumber) => zalvolin.Properties.Resources.ResourceManager.GetString("C" + tnNumber.ToString());
    }
}
