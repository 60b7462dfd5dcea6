namespace Local
{
    /// <summary>
    /// One row of the places page's people lists (nearby, contacts, invitations); kept as XML in
    /// Settings.ContactList, so every property is public and read/write.
    /// </summary>
    public class Contact
    {
        public int Margin { get; set; }
        public bool SelectF { get; set; }
        public string Bio { get; set; }
        public string Company { get; set; }
        public string Email { get; set; }
        public string FirstLast { get; set; }
        public string Location { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Place { get; set; }
        public string School { get; set; }
        public string UpdateDateS { get; set; }
        public string UserGroupF { get; set; }
        public string UserId { get; set; }
        public string UserImage { get; set; }
        public string UserInitial { get; set; }
        public string UserPhoto { get; set; }
        public string UserTextcolor { get; set; }
        public string ViewcellF { get; set; }
    }
}
