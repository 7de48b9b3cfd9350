/*
 * Stand-in declarations for the ADODB COM type library: only the members that the Adox*Impl
 * wrappers call, for the folder to build under Mono, which can't create COM objects.
 */
namespace ADODB
{
    public interface Connection
    {
        void Open(string connectionString, string userId, string password, int options);
        void Close();
    }

    public class Command
    {
        public string CommandText { get; set; }
    }
}
