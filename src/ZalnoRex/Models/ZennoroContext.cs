namespace ZalnoRex.Models
{
    public class ZennoroContext
    {
        /// <summary>
        /// The serial port of the module, as chosen in the main form.
        /// </summary>
        public string CurrentPort { get; set; }
    }
}
