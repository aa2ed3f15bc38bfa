using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.Garratia.Windows;

namespace Security.Tests.Windows
{
    /// <summary>
    /// A directory that lists its naming contexts without a server, as a forest's partitions
    /// container would.
    /// </summary>
    internal class TestDirectory : DirectoryService
    {
        public Func<ICollection<NamingContext>> Contexts;

        public TestDirectory() : base("dc1.corp.example", null, null)
        {
        }

        public override ICollection<NamingContext> NamingContexts
        {
            get { return Contexts(); }
        }

        // No object is on this directory, so a domain's own search finds nothing more.
        public override DirectoryObject GetDirectoryObject(DistinguishedName dn)
        {
            return null;
        }
    }

    [Collection("UI")]
    public class DomainBrowserTests
    {
        [Fact]
        public void EntireDirectory_ListsTheDomainsOfTheDirectory()
        {
            TestDirectory directory = new TestDirectory();
            directory.Contexts = () => new List<NamingContext>
            {
                ADDomain.CreateInstance(directory, "DC=corp,DC=example", "corp.example"),
                ADDomain.CreateInstance(directory, "DC=lab,DC=example", "lab.example"),
            };
            DomainBrowser browser = new DomainBrowser(directory, DomainBrowser.BrowserScope.EntireDirectory);
            string[] domains = null;
            bool okOnRoot = true, okOnDomain = false;
            DirectoryService selected = null;

            ModalDriver.Drive(f => f == browser, f =>
            {
                TreeView tree = ModalDriver.Find<TreeView>(f, "m_folderTree");
                Button ok = ModalDriver.Find<Button>(f, "m_okButton");
                TreeNode root = tree.Nodes[0];
                domains = root.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
                tree.SelectedNode = root;
                okOnRoot = ok.Enabled;
                selected = browser.SelectedDirectoryService;
                tree.SelectedNode = root.Nodes[0];
                okOnDomain = ok.Enabled;
                ModalDriver.Find<Button>(f, "m_cancelButton").PerformClick();
            });

            Assert.Equal(DialogResult.Cancel, browser.ShowDialog());
            Assert.Equal(new[] { "DC=corp,DC=example", "DC=lab,DC=example" }, domains);
            Assert.False(okOnRoot);
            Assert.True(okOnDomain);
            Assert.Same(directory, selected);
        }

        [Fact]
        public void DomainControllerSelector_OffersTheDomainControllersOfTheDomain()
        {
            TestDirectory directory = new TestDirectory();
            ADDomain domain = ADDomain.CreateInstance(directory, "DC=corp,DC=example", "corp.example", "dc1.corp.example");
            DomainControllerSelector selector = new DomainControllerSelector();
            int changes = 0;
            selector.ValueChanged += (s, e) => changes++;

            selector.Domain = domain;

            Assert.Equal("dc1.corp.example", selector.DomainController);
            Assert.True(selector.IsValid);
            Assert.True(changes > 0);
            selector.DomainController = "dc9.corp.example";
            Assert.False(selector.IsValid);
        }
    }
}
