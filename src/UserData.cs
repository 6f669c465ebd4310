/*
 * Plain holder of a user's ids, email, name and role number, with no logic.
 */
namespace PetRescueAPP
{
    public class UserData
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public int RoleId { get; set; }
        public int SqlId { get; set; }
    }
}
