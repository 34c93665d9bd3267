/*
 * Holds one name string and has no behavior.
 */
namespace ZalnoRex.Models.Network
{
    public class Actions
    {
        public string name { get; set; }
    }
}
