/*
 * Data for a logged-in facilitator, built from an XML response by FromXElement. FromXElement reads
 * each field from a direct child element and computes the token expiry from the local clock. Apart
 * from active_activity_id, every value is read without a null check or TryParse. A missing
 * element, or a non-numeric id, expires_in or institution id, therefore makes FromXElement throw
 * rather than return a partial object. Username and Password are not filled by FromXElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ResponseSystem.Model.Data
{
    public class Facilitator
    {
        private int id;
        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        private string _username;
        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        private string _lastName;
        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; }
        }

        private string _URL;
        public string URL
        {
            get { return _URL; }
            set { _URL = value; }
        }

        private string _email;
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        private int _institutionId;
        public int InstitutionId
        {
            get { return _institutionId; }
            set { _institutionId = value; }
        }

        private string _token;
        public string Token
        {
            get { return _token; }
            set { _token = value; }
        }

        private DateTime _tokenExpiry;
        public DateTime TokenExpiry
        {
            get { return _tokenExpiry; }
            set { _tokenExpiry = value; }
        }

        private bool _hasRunningActivityAtLogin;
        public bool HasRunningActivityAtLogin
        {
            get { return _hasRunningActivityAtLogin; }
            set { _hasRunningActivityAtLogin = value; }
        }

        private int _loginActivityID;
        public int LoginActivityID
        {
            get { return _loginActivityID; }
            set { _loginActivityID = value; }
        }


        private Dictionary<int, string> _institutions;
        public Dictionary<int, string> Institutions
        {
            get { return _institutions; }
            set { _institutions = value; }
        }

        /// <summary>
        /// The id can be given only here or through the ID setter. FromXElement passes the parsed
        /// id element.
        /// </summary>
        public Facilitator(int id)
        {
            this.id = id;
        }

        public static Facilitator FromXElement(XElement element)
        {
           Facilitator user = new Facilitator (int.Parse(element.Element("id").Value));
            user.Email = element.Element("email").Value;
            user.Name = element.Element("first_name").Value;
            user.LastName = element.Element("last_name").Value;
            user.Token = element.Element("token").Value;
            // Expiry is the local time at parse plus expires_in seconds. For example, 3600 gives a
            // time one hour after the parse.
            user.TokenExpiry = DateTime.Now.AddSeconds(int.Parse(element.Element("expires_in").Value));
            // Any non-empty text counts as a running activity, even if the parse below fails. In
            // that case LoginActivityID keeps its default of 0.
            user.HasRunningActivityAtLogin = element.Element("active_activity_id").Value != "";
            int temp = -1;
            if(int.TryParse(element.Element("active_activity_id").Value, out temp))
            {
                user.LoginActivityID = temp;
            }
            user.URL = element.Element("url").Value;
            Dictionary<int, string> insts = new Dictionary<int, string>();
            // Descendants matches institution elements at any depth under institutions. A repeated
            // id makes Dictionary.Add throw ArgumentException.
            foreach (XElement element2 in element.Element("institutions").Descendants("institution"))
            {
                insts.Add(int.Parse(element2.Element("id").Value), element2.Element("name").Value);
            }
            user.Institutions = insts;

            // An institution is chosen only when there is exactly one. With two or more,
            // InstitutionId keeps the int default of 0, the same value set explicitly for none.
            if (user.Institutions.Count == 1)
            {
                user.InstitutionId = user.Institutions.First().Key;
            }
            else if(user.Institutions.Count == 0)
            {
                user.InstitutionId = 0;
            }

            return user;
        }
    }
}
