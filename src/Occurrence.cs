/*
 * One listed occurrence: title, photo text, creation time, and the owner's SQLID as User.
 */
using System;

namespace PetRescueAPP
{
    public class Occurrence
    {
        public string Title { get; set; }
        public string PhotoBase64 { get; set; }
        public DateTime CreatedAt { get; set; }
        public string User { get; set; }
    }
}
