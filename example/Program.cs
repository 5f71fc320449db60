// Does the screen designer's part, through the stand-in in stubs/: finds the template through MEF,
// lists it, and generates a screen of Customers with their Orders.
using Microsoft.LightSwitch.Designers.ScreenTemplates.Model;
using Microsoft.LightSwitch.Model;
using Microsoft.LightSwitch.Model.Storage;
using ScreenDesignerStandIn;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;

var catalog = new AssemblyCatalog(Path.Combine(AppContext.BaseDirectory, "LsCollapsibleList.Design.dll"));
using var container = new CompositionContainer(catalog);
// Single throws unless exactly one export carries TargetPlatform "MobileWeb"; the cast expects
// that metadata value to be a string.
var factory = container.GetExports<IScreenTemplateFactory, IDictionary<string, object>>()
    .Single(export => (string)export.Metadata["TargetPlatform"] == "MobileWeb");
var template = factory.Value.CreateScreenTemplate();
// The same object must also implement IScreenTemplateMetadata, or this cast throws
// InvalidCastException.
var metadata = (IScreenTemplateMetadata)template;

Console.WriteLine("== Template");
// The metadata gathers the values of the factory's MEF metadata attributes, so keys such as
// TemplateId and ScreenEditMode appear here as well as TargetPlatform.
foreach (var entry in factory.Metadata)
{
    Console.WriteLine($"{entry.Key}: {entry.Value}");
}
Console.WriteLine($"TemplateName: {metadata.TemplateName}");
Console.WriteLine($"DisplayName: {metadata.DisplayName}");
Console.WriteLine($"Description: {metadata.Description}");
Console.WriteLine($"RootDataSource: {metadata.RootDataSource}");
Console.WriteLine($"SupportsChildCollections: {metadata.SupportsChildCollections}");
Console.WriteLine($"PreviewImage: {metadata.PreviewImage}");
Console.WriteLine($"SmallIcon: {metadata.SmallIcon}");

var module = new ModelModule();
// Add sets the item's Module and returns it with its own type, so the simple types can serve at
// once as property types below.
var int32 = module.Add(new SimpleType { Name = "Int32" });
var text = module.Add(new SimpleType { Name = "String" });
var customer = module.Add(new EntityType { Name = "Customer" });
var order = module.Add(new EntityType { Name = "Order" });
customer.Properties = new[] { new EntityProperty { Name = "Id", PropertyType = int32 }, new EntityProperty { Name = "Name", PropertyType = text } };
order.Properties = new[]
{
    new EntityProperty { Name = "Id", PropertyType = int32 },
    new EntityProperty { Name = "Description", PropertyType = text },
    new EntityProperty { Name = "Customer", PropertyType = customer }
};
// Screen collection properties name these types by string ("CustomerCollection",
// "OrderCollection"), so the names must match.
module.Add(new SequenceType { Name = "CustomerCollection", ElementType = customer });
module.Add(new SequenceType { Name = "OrderCollection", ElementType = order });
module.Add(new EntityContainer
{
    Name = "ApplicationData",
    EntitySets = new[] { new EntitySet { Name = "Customers", EntityType = customer }, new EntitySet { Name = "Orders", EntityType = order } }
});

var children = new List<ScreenCollectionProperty>();
// Orders is passed only when the template says it supports child collections; otherwise the host
// gets an empty list.
if (metadata.SupportsChildCollections)
{
    children.Add(new ScreenCollectionProperty { Name = "Orders", PropertyType = "OrderCollection" });
}
// ScreenNameFormat is a composite format string filled with "Customers" as argument 0; the last
// argument is an empty parameter list.
var host = new ScreenTemplateHost(string.Format(metadata.ScreenNameFormat, "Customers"), module,
    new ScreenCollectionProperty { Name = "Customers", PropertyType = "CustomerCollection" }, children, new ScreenPropertyBase[0]);
// Generate returns nothing: it fills the host's content roots, methods and script in place.
template.Generate(host);

Console.WriteLine();
Console.WriteLine($"== Screen {host.ScreenName}");
Console.Write(host.DescribeContentTree());
Console.WriteLine();
Console.WriteLine("== Code-behind");
Console.WriteLine(host.ScreenCodeBehind);
