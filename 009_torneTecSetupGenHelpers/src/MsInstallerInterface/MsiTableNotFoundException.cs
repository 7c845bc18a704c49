namespace torneTec.SetupGen.Helpers.MsInstallerInterface
{
    /// <summary>
    /// Raised by <see cref="MsInstallerConnector.ReadTable"/> when the database holds no table of
    /// the queried name. Readers of optional tables catch it before MsiAccessException.
    /// </summary>
    public class MsiTableNotFoundException : MsiAccessException
    {
        public MsiTableNotFoundException(string message) : base(message) { }
    }
}
