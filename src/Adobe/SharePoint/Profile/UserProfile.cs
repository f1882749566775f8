/*
 * Holds a user's email address and first and last name as plain settable strings with no checks.
 */
using System;

namespace Adobe.SharePoint.Profile
{
    public class UserProfile
    {
        public String UserEmail
        {
            get; set;
        }

        public String FirstName
        {
            get; set;
        }

        public String LastName
        {
            get; set;
        }
    }
}
