/*
 * Tests that OrgStructureRegistrationWorker finds the terminal group's record in the org-structure
 * client, walks its parent chain and publishes the levels through IOrgStructureContext. Start
 * seeds the client before resolving the worker, and the tests then observe only the context.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Clients.OrgStructure.Client;
using Clients.OrgStructure.Interfaces;
using Clients.OrgStructure.Models;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Models;
using Plugin.Sdk.Workers;
using Xunit;
using static Plugin.Sdk.Tests.TestHelpers;

namespace Plugin.Sdk.Tests.General
{
    public class OrgStructureTests
    {
        internal static IContainer Start(GeneralTerminalInfo terminalInfo, Action<OrgStructureClient> fill)
        {
            var builder = GeneralFixtures.Builder(terminalInfo).RegisterOrgStructureComponents();
            // Only the attribute names listed here are kept on context nodes, which is why the
            // unit's other attribute is expected to be missing.
            builder.Register(_ => new OrgStructureContextAttributeKeys(new[] { "electronic_queue" })).AsSelf().SingleInstance();
            var container = builder.Build();
            // The cast to the concrete client gives access to SaveRecord; seeding runs before the
            // worker is resolved below, so the records are already present when the worker is
            // created.
            fill((OrgStructureClient)container.Resolve<IOrgStructureClient>());
            container.Resolve<OrgStructureRegistrationWorker>();
            return container;
        }

        [Fact]
        public void Worker_PutsTerminalGroupBranch_IntoContext()
        {
            var terminalInfo = GeneralFixtures.TerminalInfo();
            Guid organization = Guid.NewGuid(), brand = Guid.NewGuid(), unit = Guid.NewGuid();
            using var container = Start(terminalInfo, client =>
            {
                client.SaveRecord(new OrgStructureRecord { Id = organization, Name = "Org" });
                client.SaveRecord(new OrgStructureRecord { Id = brand, ParentId = organization, Name = "Brand" });
                client.SaveRecord(new OrgStructureRecord
                {
                    Id = unit, ParentId = brand, Name = "Unit",
                    Attributes = new Dictionary<string, string> { ["electronic_queue"] = "{}", ["other"] = "x" }
                });
                // The chain runs group, unit, brand, organization, and its starting point is this
                // terminal's TerminalsGroupId.
                client.SaveRecord(new OrgStructureRecord { Id = terminalInfo.TerminalsGroupId, ParentId = unit, Name = "Group" });
            });
            var context = container.Resolve<IOrgStructureContext>();

            Eventually(() => context.Current.IsAvailable, "org structure loaded");
            Assert.Equal("Group", context.Current.TerminalGroup.Name);
            Assert.Equal("Brand", context.Current.Brand.Name);
            Assert.Equal(organization, context.Current.Organization.Id);
            Assert.Equal(new Dictionary<string, string> { ["electronic_queue"] = "{}" }, context.Current.Unit.Attributes);
        }

        [Fact]
        public void Worker_WithoutRecord_LeavesContextUnavailable()
        {
            using var container = Start(GeneralFixtures.TerminalInfo(), _ => { });

            // With no event to wait for, a fixed pause gives the worker time to run before
            // checking that the context is still unavailable.
            System.Threading.Thread.Sleep(300);
            Assert.False(container.Resolve<IOrgStructureContext>().Current.IsAvailable);
        }
    }
}
