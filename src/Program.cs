using System;
using System.Windows.Forms;

namespace mixiRaku
{
    static class Program
    {
        /// <summary>
        /// Starts the friends list. The two arguments, when given, are the login email and
        /// password of the social network site.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            ListSetting info = new ListSetting();
            if (args.Length >= 2)
            {
                info.email = args[0];
                info.pass = args[1];
            }
            Application.Run(new FrmList(info));
        }
    }
}
