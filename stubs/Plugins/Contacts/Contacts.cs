// Stands in for Xam.Plugin.Contacts (Plugin.Contacts): the phone's address book, read from
// LOCAL_DATA/contacts.txt, one `Name;Phone;Email` a line. The device revokes access by setting
// CrossContacts.GrantedF (its `revoke contact`).
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Plugin.Contacts.Abstractions;

namespace Plugin.Contacts.Abstractions
{
    public class ContactPhone
    {
        public string Number { get; set; }
    }

    public class ContactEmail
    {
        public string Address { get; set; }
    }

    public class Contact
    {
        public string DisplayName { get; set; }
        public List<ContactPhone> Phones { get; } = new List<ContactPhone>();
        public List<ContactEmail> Emails { get; } = new List<ContactEmail>();
    }

    public interface IContacts
    {
        Task<bool> RequestPermission();
        Task<IList<Contact>> GetContactsAsync();
    }
}

namespace Plugin.Contacts
{
    public static class CrossContacts
    {
        /// <summary>The device's contact permission.</summary>
        public static bool GrantedF = true;

        public static IContacts Current { get; } = new DeviceContacts();
    }

    class DeviceContacts : IContacts
    {
        /// <summary>
        /// Answers with GrantedF at once and shows no prompt, where the plugin asks the platform,
        /// which may prompt the user.
        /// </summary>
        public Task<bool> RequestPermission() => Task.FromResult(CrossContacts.GrantedF);

        public Task<IList<Contact>> GetContactsAsync()
        {
            IList<Contact> List0 = new List<Contact>();
            string FileName = Path.Combine(Plugins.DataFolder.Get(), "contacts.txt");
            if (!CrossContacts.GrantedF || !File.Exists(FileName))
                return Task.FromResult(List0);

            foreach (string Line in File.ReadAllLines(FileName))
            {
                string[] Part = Line.Split(';');
                if (Part[0].Trim() == "")
                    continue;
                var Contact0 = new Contact { DisplayName = Part[0].Trim() };
                if (Part.Length > 1 && Part[1].Trim() != "")
                    Contact0.Phones.Add(new ContactPhone { Number = Part[1].Trim() });
                if (Part.Length > 2 && Part[2].Trim() != "")
                    Contact0.Emails.Add(new ContactEmail { Address = Part[2].Trim() });
                List0.Add(Contact0);
            }
            return Task.FromResult(List0);
        }
    }
}
