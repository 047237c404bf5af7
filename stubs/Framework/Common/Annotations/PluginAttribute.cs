// Stand-in for the framework's plug-in annotations (Framework.Common.Annotations): how the host finds a plug-in.
namespace Torritix.Client.Framework.Common.Annotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public PluginAttribute(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }

        public string Version { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DescriptorAttribute : Attribute
    {
        public string Description { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PublisherAttribute : Attribute
    {
        public string Name { get; set; }

        public string Website { get; set; }

        public string Support { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PublishedUnelevatedInterfaceAttribute : Attribute
    {
        public PublishedUnelevatedInterfaceAttribute(Type contract)
        {
            Contract = contract;
        }

        public Type Contract { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PluginRequiresAttribute : Attribute
    {
        public string Id { get; set; }

        public string Version { get; set; }
    }
}
