namespace mixiRaku
{
    /// <summary>
    /// The login email and password of the social network site, typed into its login form by
    /// FrmList's user view.
    /// </summary>
    public class ListSetting
    {
        public string email = "";
        public string pass = "";
    }
}
