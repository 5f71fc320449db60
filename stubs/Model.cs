// Stand-in for the LightSwitch designer's data model API, which no package registry serves:
// the interfaces the template reads, and plain classes to describe a model with them.
using System.Collections.Generic;

namespace Microsoft.LightSwitch.Model
{
    public interface INamedItem
    {
        string Name { get; }
    }

    /// <summary>An item declared at the top of a module: a type or an entity container.</summary>
    public interface IGlobalItem : INamedItem
    {
        IModule Module { get; }
    }

    public interface IModule
    {
        IEnumerable<IGlobalItem> GlobalItems { get; }
    }

    public interface IDataType : INamedItem
    {
    }

    /// <summary>A collection type; a screen collection property names one.</summary>
    public interface ISequenceType : IDataType
    {
        IDataType ElementType { get; }
    }

    public interface IEntityType : IDataType
    {
        IEnumerable<IEntityPropertyDefinition> Properties { get; }
    }

    public interface IEntityPropertyDefinition : INamedItem
    {
        IDataType PropertyType { get; }
    }

    public interface IEntityContainerDefinition : IGlobalItem
    {
        IEnumerable<IEntitySetDefinition> EntitySets { get; }
    }

    public interface IEntitySetDefinition : INamedItem
    {
        IEntityType EntityType { get; }
    }

    /// <summary>A module; <see cref="Add{T}"/> declares a global item in it.</summary>
    public class ModelModule : IModule
    {
        private readonly List<IGlobalItem> globalItems = new List<IGlobalItem>();

        public IEnumerable<IGlobalItem> GlobalItems => globalItems;

        public T Add<T>(T item) where T : GlobalItem
        {
            item.Module = this;
            globalItems.Add(item);
            return item;
        }
    }

    public abstract class GlobalItem : IGlobalItem
    {
        public string Name { get; set; }

        public IModule Module { get; internal set; }
    }

    /// <summary>A simple type such as Int32 or String.</summary>
    public class SimpleType : GlobalItem, IDataType
    {
    }

    public class EntityType : GlobalItem, IEntityType
    {
        public IEnumerable<IEntityPropertyDefinition> Properties { get; set; } = new List<IEntityPropertyDefinition>();
    }

    public class EntityProperty : IEntityPropertyDefinition
    {
        public string Name { get; set; }

        public IDataType PropertyType { get; set; }
    }

    public class SequenceType : GlobalItem, ISequenceType
    {
        public IDataType ElementType { get; set; }
    }

    public class EntityContainer : GlobalItem, IEntityContainerDefinition
    {
        public IEnumerable<IEntitySetDefinition> EntitySets { get; set; } = new List<IEntitySetDefinition>();
    }

    public class EntitySet : IEntitySetDefinition
    {
        public string Name { get; set; }

        public IEntityType EntityType { get; set; }
    }
}
