namespace BRIVONOR.DHCPServer
{
    /// <summary>
    /// Holds no members in this file.
    /// </summary>
    class Program
    {
    }
}
