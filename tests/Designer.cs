using Microsoft.LightSwitch.Designers.ScreenTemplates.Model;
using Microsoft.LightSwitch.Model;
using Microsoft.LightSwitch.Model.Storage;
using ScreenDesignerStandIn;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;

namespace LsCollapsibleList.Tests
{
    /// <summary>Joins the template to the stand-in designer the way the example does.</summary>
    internal static class Designer
    {
        /// <summary>
        /// The template assembly is looked for in the test output folder, beside the test binaries.
        /// </summary>
        public static readonly string AssemblyPath = Path.Combine(AppContext.BaseDirectory, "LsCollapsibleList.Design.dll");

        /// <summary>
        /// Each call makes a new catalog and container, so no exports are shared between calls.
        /// </summary>
        public static IEnumerable<Lazy<IScreenTemplateFactory, IDictionary<string, object>>> Factories()
            => new CompositionContainer(new AssemblyCatalog(AssemblyPath)).GetExports<IScreenTemplateFactory, IDictionary<string, object>>();

        /// <summary>A model of Customers and their Orders; either part can be left out or doubled for the rules.</summary>
        public static ModelModule Model(bool customerHasId = true, bool secondCustomerSet = false)
        {
            var module = new ModelModule();
            var int32 = module.Add(new SimpleType { Name = "Int32" });
            var text = module.Add(new SimpleType { Name = "String" });
            var customer = module.Add(new EntityType { Name = "Customer" });
            var order = module.Add(new EntityType { Name = "Order" });
            // When customerHasId is false, Skip(1) drops Id and leaves Customer with Name alone.
            customer.Properties = new[] { new EntityProperty { Name = "Id", PropertyType = int32 }, new EntityProperty { Name = "Name", PropertyType = text } }
                .Skip(customerHasId ? 0 : 1).ToList();
            order.Properties = new[] { new EntityProperty { Name = "Id", PropertyType = int32 }, new EntityProperty { Name = "Customer", PropertyType = customer } };
            module.Add(new SequenceType { Name = "CustomerCollection", ElementType = customer });
            module.Add(new SequenceType { Name = "OrderCollection", ElementType = order });
            var sets = new List<IEntitySetDefinition> { new EntitySet { Name = "Customers", EntityType = customer }, new EntitySet { Name = "Orders", EntityType = order } };
            // A second set over Customer means two sets hold the parent's element type;
            // RulesOfGenerate expects InvalidOperationException then.
            if (secondCustomerSet)
            {
                sets.Add(new EntitySet { Name = "FormerCustomers", EntityType = customer });
            }
            module.Add(new EntityContainer { Name = "ApplicationData", EntitySets = sets });
            return module;
        }

        /// <summary>Generates the screen "Screen" over Customers, or over the primary given, with Orders as child collection where asked.</summary>
        public static ScreenTemplateHost Generate(ModelModule module, bool withOrders = true, bool withPrimary = true, ScreenPropertyBase primary = null, params ScreenPropertyBase[] parameters)
        {
            var children = withOrders ? new[] { new ScreenCollectionProperty { Name = "Orders", PropertyType = "OrderCollection" } } : new ScreenCollectionProperty[0];
            // An explicit primary wins; otherwise withPrimary chooses between the Customers
            // collection and null, and the host leaves a null primary out of its screen
            // properties.
            primary ??= withPrimary ? new ScreenCollectionProperty { Name = "Customers", PropertyType = "CustomerCollection" } : null;
            // The screen is named "Screen", which the tests look for in script names such as
            // myapp.Screen.X_execute.
            var host = new ScreenTemplateHost("Screen", module, primary, children, parameters);
            ((IScreenTemplate)Factories().Single().Value.CreateScreenTemplate()).Generate(host);
            return host;
        }

        /// <summary>
        /// Walks the tree in preorder: the root, then each child's whole subtree in order.
        /// </summary>
        public static IEnumerable<ContentItem> All(ContentItem root)
            => new[] { root }.Concat(root.ChildItems.SelectMany(All));

        /// <summary>
        /// Single throws if the name is missing from the subtree or occurs more than once.
        /// </summary>
        public static ContentItem Find(ContentItem root, string name) => All(root).Single(item => item.Name == name);
    }
}
