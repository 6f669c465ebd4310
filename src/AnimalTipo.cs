/*
 * Holds one animal type: a numeric Id paired with its Nome.
 */
namespace PetRescueAPP
{
    public class AnimalTipo
    {
        public int Id { get; set; }
        public string Nome { get; set; }
    }
}
