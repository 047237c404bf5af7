// Stand-in for the framework's ELob enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum ELob
    {
        Consumer,
        Others,
    }
}
