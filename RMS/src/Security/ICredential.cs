namespace RMS.Security
{
    /// <summary>
    /// Marks the one on whose behalf a request is made, such as a staff member or public access.
    /// </summary>
    public interface ICredential
    {
    }
}
