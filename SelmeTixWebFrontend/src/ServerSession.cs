namespace SelmeTix.WebFrontend
{
    /// <summary>
    /// A game server of a product, as listed by Servers/Index.
    /// </summary>
    public class ServerSession
    {
        public int ProductID { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public int Port { get; set; }
    }
}
