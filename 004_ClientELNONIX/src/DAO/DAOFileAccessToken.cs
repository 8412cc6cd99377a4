/*
 * Describes one access request: its token string, read or write permission, and whether it
 * currently holds the file's writing flag.
 */
using System;
namespace Client.ELNONIX.DAO
{
    public class DAOFileAccessToken
    {
        public enum Permission
        {
            Read,
            Write
        }

        public String  Token { get; set; }
        public Permission AccessPermission { get; set; }
        public Boolean WritingInProgress { get; set; }
    }
} //EOC
