// Stand-in for the framework's EEnumerationType enum (DomainModel).
namespace Torritix.DordeTor.Client.DomainModel
{
    public enum EEnumerationType
    {
        BackGround,
        Dynamic,
        Force,
        IfNotEnumeratedOrFailed,
    }
}
