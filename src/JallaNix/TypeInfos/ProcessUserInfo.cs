/*
 * User record with a string id and nickname, a Did defaulting to -1, an admin flag, a PostList
 * string and Enabled defaulting to true.
 */
namespace JallaNix.TypeInfos
{
    public class ProcessUserInfo
    {
        public string userid { get; set; } = "";
        public string nickname { get; set; } = "";
        public int Did { get; set; } = -1;
        public bool isAdmin { get; set; } = false;
        public string PostList { get; set; } = "";
        public bool Enabled { get; set; } = true;
    }
}
