using Microsoft.LightSwitch.Designers.ScreenTemplates.Model;
using Microsoft.LightSwitch.Model;
using Microsoft.LightSwitch.Model.Storage;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using static LsCollapsibleList.Tests.Designer;

namespace LsCollapsibleList.Tests
{
    public class TemplateTests
    {
        [Fact]
        public void DesignerFindsAndListsTheTemplate()
        {
            var factory = Factories().Single(export => (string)export.Metadata["TargetPlatform"] == "MobileWeb");
            var template = factory.Value.CreateScreenTemplate();
            var metadata = (IScreenTemplateMetadata)template;

            // The TemplateId in the export's metadata must equal the TemplateName the template
            // reports.
            Assert.Equal(metadata.TemplateName, factory.Metadata["TemplateId"]);
            Assert.Equal(ScreenEditMode.Both, factory.Metadata["ScreenEditMode"]);
            // Each CreateScreenTemplate call must give a new template object.
            Assert.NotSame(template, factory.Value.CreateScreenTemplate());
            var assembly = Assembly.LoadFrom(AssemblyPath);
            foreach (var icon in new[] { metadata.PreviewImage, metadata.SmallIcon })
            {
                // An icon URI has the form "/AssemblyName;component/ResourceName": the part before
                // the separator must name the template assembly, and the part after must be a
                // manifest resource in it; a URI without the separator fails at parts[1].
                var parts = icon.OriginalString.Split(";component/");
                Assert.Equal("/" + assembly.GetName().Name, parts[0]);
                using var resource = assembly.GetManifestResourceStream(parts[1]);
                Assert.NotNull(resource);
            }
        }

        [Fact]
        public void ParentWithChildCollectionGetsSectionsPopupsAndTheirScript()
        {
            var host = Generate(Model());

            var group = host.ScreenTabPagesContentItem.ChildItems.Single();
            // The list comes after AddMainData and is named after the element type, Customer,
            // while it is bound to the Customers collection.
            Assert.Equal(new[] { "AddMainData", "Customer" }, group.ChildItems.Select(item => item.Name));
            var list = group.ChildItems[1];
            Assert.Same(host.PrimaryDataSourceProperty, list.BoundProperty);
            Assert.Equal("Microsoft.LightSwitch.MobileWeb:List", list.View);
            var rows = list.ChildItems.Single();
            Assert.Equal("ParentRowsLayout", rows.Name);
            // Find also requires each of these names to occur only once under the rows layout.
            Assert.Equal(new[] { "EditMainData", "AddData" }, Find(rows, "ChildColumsLayout").ChildItems.Select(item => item.Name));
            var nested = Find(rows, "NestedElements");
            // The value expression is the entity type name followed by the property path, here the
            // parent's Id.
            Assert.Equal("Customer/Properties[Id]", nested.ValueExpression.ToString());
            Assert.Equal("Microsoft.LightSwitch.MobileWeb:ValueCustomControl", nested.View);

            var popups = host.ScreenDialogPagesContentItem.ChildItems;
            // There is one popup per entity type, parent first; the parent's commands end in
            // "Main" and the child's do not, while both have a CancelData.
            Assert.Equal(new[] { "CustomerPopup", "OrderPopup" }, popups.Select(popup => popup.Name));
            Assert.Equal(new[] { "Customer buttons", "Customer" }, popups[0].ChildItems.Select(item => item.Name));
            Assert.Equal(new[] { "SaveDataMain", "DeleteDataMain", "CancelData" }, popups[0].ChildItems[0].ChildItems.Select(item => item.Name));
            Assert.Equal(new[] { "Id", "Name" }, popups[0].ChildItems[1].ChildItems.Select(item => item.Name));
            Assert.Equal(new[] { "SaveData", "DeleteData", "CancelData" }, popups[1].ChildItems[0].ChildItems.Select(item => item.Name));
            Assert.Equal(new[] { "Id", "Customer" }, popups[1].ChildItems[1].ChildItems.Select(item => item.Name));

            var script = host.ScreenCodeBehind;
            var commands = All(host.ScreenTabPagesContentItem).Concat(All(host.ScreenDialogPagesContentItem))
                .Where(item => item.Kind == ContentItemKind.Command).ToList();
            // 9 = AddMainData, EditMainData and AddData in the tab tree, plus three buttons in
            // each of the two popups.
            Assert.Equal(9, commands.Count);
            foreach (var command in commands)
            {
                // Each command's Tap must be a chain over a call; its MethodId must match exactly
                // one screen method, and that method must have an _execute handler in the script.
                var call = (CallExpression)((ChainExpression)command.ControlPropertyExpressionTrees["Tap"].Body).Expression;
                var method = host.ScreenMethods.Single(m => m.Id == call.MethodId);
                Assert.Contains($"myapp.Screen.{method.Name}_execute = function (screen)", script);
            }
            foreach (var popup in popups)
            {
                Assert.Contains($"showPopup('{popup.Name}')", script);
            }
            Assert.Contains("myapp.Screen.ParentRowsLayout_postRender = function", script);
            Assert.Contains("myapp.Screen.NestedElements_render = function", script);
            Assert.Contains("ApplicationData.Orders", script);
            // The child query filters orders by their Customer's Id, with CustomerId turned into
            // OData text as an Int32.
            Assert.Contains("var filter = '(Customer/Id eq ' + msls._toODataString(CustomerId, Int32) + ')';", script);
            AssertNodeAccepts(script);
        }

        [Fact]
        public void QueryParametersComeAheadOfTheList()
        {
            // These parameters have no DataType; only their names and object identity matter here.
            var parameters = new[] { new ScreenProperty { Name = "MinimumId" }, new ScreenProperty { Name = "MaximumId" } };

            var host = Generate(Model(), primary: new ScreenCollectionProperty { Name = "CustomersById", PropertyType = "CustomerCollection" }, parameters: parameters);

            var group = host.ScreenTabPagesContentItem.ChildItems.Single();
            Assert.Equal(new[] { "MinimumId", "MaximumId", "AddMainData", "Customer" }, group.ChildItems.Select(item => item.Name));
            // ScreenProperty does not override Equals, so the items must be bound to these very
            // objects, in the order given.
            Assert.Equal(parameters, group.ChildItems.Take(2).Select(item => item.BoundProperty));
            // The script reaches the list under the query's screen property, not the entity set's name.
            Assert.Contains("screen.Customer = screen.CustomersById.selectedItem;", host.ScreenCodeBehind);
            Assert.DoesNotContain("screen.Customers.", host.ScreenCodeBehind);
        }

        [Fact]
        public void NoChildCollectionGivesTheListAlone()
        {
            var host = Generate(Model(), withOrders: false);

            // The Single calls show that AddMainData is dropped as well, leaving the list as the
            // group's only child.
            var list = host.ScreenTabPagesContentItem.ChildItems.Single().ChildItems.Single();
            Assert.Equal("Customer", list.Name);
            Assert.Equal("ParentRowsLayout", list.ChildItems.Single().Name);
            Assert.Empty(list.ChildItems[0].ChildItems);
            Assert.Empty(host.ScreenDialogPagesContentItem.ChildItems);
            Assert.Empty(host.ScreenMethods);
            Assert.Equal("", host.ScreenCodeBehind);
        }

        [Fact]
        public void RulesOfGenerate()
        {
            // No primary data source, or a single entity, which RootDataSource allows: the group alone.
            var module = Model();
            // The Customer entity type serves as the DataType of a single-entity primary below.
            var customer = module.GlobalItems.OfType<IEntityType>().Single(type => type.Name == "Customer");
            // A null primary and a scalar entity primary must both leave the group empty, with no
            // popups and no script.
            foreach (var bare in new[] { Generate(module, withPrimary: false), Generate(module, primary: new ScreenProperty { Name = "Customer", DataType = customer }) })
            {
                Assert.Empty(bare.ScreenTabPagesContentItem.ChildItems.Single().ChildItems);
                Assert.Empty(bare.ScreenDialogPagesContentItem.ChildItems);
                Assert.Equal("", bare.ScreenCodeBehind);
            }

            // A parent type without Id: no NestedElements, but the sections' script all the same.
            var noId = Generate(Model(customerHasId: false));
            Assert.DoesNotContain(All(noId.ScreenTabPagesContentItem), item => item.Name == "NestedElements");
            // The render function is still written even when no item uses it.
            Assert.Contains("myapp.Screen.NestedElements_render = function", noId.ScreenCodeBehind);

            // The parent's element type must be held by exactly one entity set.
            Assert.Throws<InvalidOperationException>(() => Generate(Model(secondCustomerSet: true)));
        }

        /// <summary>
        /// Writes the script to a uniquely named temp file, runs "node --check", which parses the
        /// file without running it, deletes the file, and fails with node's error output as the
        /// message.
        /// </summary>
        private static void AssertNodeAccepts(string script)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".js");
            File.WriteAllText(file, script);
            using var node = Process.Start(new ProcessStartInfo("node", $"--check \"{file}\"") { RedirectStandardError = true });
            // Standard error is read to the end before WaitForExit, so that a full pipe cannot
            // keep node from exiting.
            var errors = node.StandardError.ReadToEnd();
            node.WaitForExit();
            File.Delete(file);
            Assert.True(node.ExitCode == 0, errors);
        }
    }
}
