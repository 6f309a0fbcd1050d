/*
 * Tests plug-in manifest loading into one merged data tree, option values surviving a save and
 * reload, a bounded most-recent-first item ring, and ExceptionService falling back to a failing
 * service-wide handler. xUnit makes a new ApplicationCoreLoaderTests instance for each test. Its
 * constructor writes two manifests beside the test assembly, and Dispose removes them together
 * with that instance's temp folder. LoadCore builds a fresh provider and loader over that folder
 * each time. Two loads in one test therefore share state only through the files written there.
 */
using System;
using System.IO;
using Devart.AppCore;
using Devart.AppCore.Contracts;
using Xunit;

namespace Tests.AppCore
{
  /// <summary>
  /// Plain plug-in that the test manifest names; it owns the test option set.
  /// </summary>
  public sealed class TestPlugin : IPlugin
  {
    /// <summary>
    /// Does nothing. The plug-in exists only so that both manifests name a class that can be
    /// loaded.
    /// </summary>
    public void Initialize(IServiceProvider serviceProvider)
    {
    }
  }

  public sealed class TestOptions : OptionSet
  {
    public TestOptions()
    {
      // These defaults, Count 1 and Name "none", are what a fresh option manager returns before
      // anything has been saved. The test reading Count expects 1.
      AddProperty("Count", typeof(int), 1, null);
      AddProperty("Name", typeof(string), "none", null);
    }
  }

  public class ApplicationCoreLoaderTests : IDisposable
  {
    private const string Ns = "http://schemas.devart.com/appcore/2010/plugins";
    /// <summary>
    /// A GUID in "N" format (32 hex digits) makes the folder unique per test instance. The product
    /// and shared folders go under it.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "appcore-" + Guid.NewGuid().ToString("N"));
    private readonly string onManifest = Path.Combine(AppContext.BaseDirectory, "apptest-on.plugin");
    private readonly string offManifest = Path.Combine(AppContext.BaseDirectory, "apptest-off.plugin");

    public ApplicationCoreLoaderTests()
    {
      // TestOn is enabled and contributes three nodes: plugins/TestOn, an options node binding set
      // id TestSet to TestOptions, and a Services node with one item.
      File.WriteAllText(onManifest,
        "<Plugin xmlns='" + Ns + "'>" +
        "<Node path='plugins/TestOn'><Source Assembly='Tests' ClassName='Tests.AppCore.TestPlugin'/>" +
        "<Behavior LoadAtStartup='false' DefaultDisabled='false'/></Node>" +
        "<Node path='options'><set id='TestSet' ClassName='Tests.AppCore.TestOptions'/></Node>" +
        "<Node path='Services'><service id='TestService'>text</service></Node></Plugin>");
      // TestOff is disabled by default. The merge test expects its plugins node to be kept and its
      // Editors node to be left out of the tree.
      File.WriteAllText(offManifest,
        "<Plugin xmlns='" + Ns + "'>" +
        "<Node path='plugins/TestOff'><Source Assembly='Tests' ClassName='Tests.AppCore.TestPlugin'/>" +
        "<Behavior LoadAtStartup='false' DefaultDisabled='true'/></Node>" +
        "<Node path='Editors'><editor id='OffEditor'/></Node></Plugin>");
    }

    /// <summary>
    /// The recursive delete removes everything LoadCore left under dir, including the cache and any
    /// saved options.
    /// </summary>
    public void Dispose()
    {
      File.Delete(onManifest);
      File.Delete(offManifest);
      if (Directory.Exists(dir))
        Directory.Delete(dir, true);
    }

    /// <summary>
    /// Every call makes a new provider and loader. A second call sees earlier changes only through
    /// files under dir, which is what the option test relies on.
    /// </summary>
    private CoreServiceProvider LoadCore()
    {
      CoreServiceProvider core = new CoreServiceProvider();
      ApplicationCoreLoader loader = new ApplicationCoreLoader(core);
      loader.Initialize(new InitParams { ProductFolder = Path.Combine(dir, "product"), SettingsFolder = Path.Combine(dir, "shared") });
      loader.Load(new LoadParams { ForceMerge = true });
      return core;
    }

    [Fact]
    public void ManifestsAreMergedAndADisabledPluginKeepsOnlyItsPluginsNode()
    {
      CoreServiceProvider core = LoadCore();
      IDataTree tree = core.GetDataTree();
      IDataNode node;

      Assert.True(tree.TryGetNode(null, "plugins/TestOn", out node));
      Assert.True(tree.TryGetNode(null, "plugins/TestOff", out node));
      Assert.True(tree.TryGetNode(null, "Services", out node));
      // The first Services item records TestOn as its owner, so merged items carry the name of the
      // plug-in that supplied them.
      Assert.Equal("TestOn", node.Items[0].Owner);
      Assert.False(tree.TryGetNode(null, "Editors", out node));
      // The merged tree was written to the cache file in the product folder.
      Assert.True(File.Exists(Path.Combine(dir, "product", "plugins.cache")));
      // The file-system service lists the cache as the only file in the product folder, and its
      // directory listing of dir matches System.IO's.
      Assert.Equal(new[] { Path.Combine(dir, "product", "plugins.cache") }, core.GetFileSystem().GetFiles(Path.Combine(dir, "product")));
      Assert.Equal(Directory.GetDirectories(dir), core.GetFileSystem().GetDirectories(dir));
    }

    [Fact]
    public void OptionValuesAreSavedAndReadBackByANewOptionManager()
    {
      IOptionManager options = LoadCore().GetOptionManager();
      Assert.Equal(1, options.GetValue<int>("TestSet", "Count"));
      options.SetValue("TestSet", "Count", 7);
      options.SetValue("TestSet", "Name", "saved");
      // Saving writes the set under dir. The second LoadCore below can then read 7 and "saved"
      // instead of the defaults 1 and "none".
      options.SaveOptions("TestSet");

      IOptionManager reread = LoadCore().GetOptionManager();
      Assert.Equal(7, reread.GetValue<int>("TestSet", "Count"));
      Assert.Equal("saved", reread.GetValue<string>("TestSet", "Name"));
      // A set id that no manifest defines throws ArgumentException rather than returning a
      // default.
      Assert.Throws<ArgumentException>(() => reread.GetValue<int>("NoSuchSet", "Count"));
    }
  }

  public class ItemRingTests
  {
    [Fact]
    public void PushKeepsNewestFirstDropsTheOldestAndMovesARepeatToTheFront()
    {
      // Capacity 3. Pushing A, B, C gives C, B, A, and pushing D drops the oldest, A, leaving D,
      // C, B. Pushing B again moves it to the front, giving B, D, C, and the count stays 3.
      ItemRing ring = new ItemRing(3, typeof(string), null);
      ring.PushItem("A");
      ring.PushItem("B");
      ring.PushItem("C");
      ring.PushItem("D");
      Assert.Equal(new[] { "D", "C", "B" }, new[] { ring.GetItem<string>(0), ring.GetItem<string>(1), ring.GetItem<string>(2) });

      ring.PushItem("B");
      Assert.Equal(new[] { "B", "D", "C" }, new[] { ring.GetItem<string>(0), ring.GetItem<string>(1), ring.GetItem<string>(2) });
      Assert.Equal(3, ring.ItemCount);
    }

    [Fact]
    public void RemovingKeepsTheItemsPackedAndVisibleCountIsClampedToCapacity()
    {
      ItemRing ring = new ItemRing(3, typeof(string), null);
      ring.PushItem("A");
      ring.PushItem("B");
      // Index 0 is the newest item, B. Removing it shifts A to index 0 and leaves a count of 1.
      // Removing an absent value returns false.
      Assert.True(ring.RemoveAt(0));
      Assert.Equal("A", ring.GetItem<string>(0));
      Assert.Equal(1, ring.ItemCount);
      Assert.False(ring.RemoveItem("Z"));

      // VisibleItemCount is clamped to the range 1 to capacity: 25 reads back as 3, and 0 reads
      // back as 1.
      ring.VisibleItemCount = 25;
      Assert.Equal(3, ring.VisibleItemCount);
      ring.VisibleItemCount = 0;
      Assert.Equal(1, ring.VisibleItemCount);
    }

    [Fact]
    public void ACloneCopiesTheItemsInOrder()
    {
      ItemRing ring = new ItemRing(3, typeof(string), null);
      ring.PushItem("A");
      ring.PushItem("B");
      // Clearing the original afterwards shows that the clone holds its own items, still newest
      // first: B, then A.
      ItemRing copy = (ItemRing)ring.Clone();
      ring.Clear();
      Assert.Equal("B", copy.GetItem<string>(0));
      Assert.Equal("A", copy.GetItem<string>(1));
      Assert.Equal(2, copy.ItemCount);
    }
  }

  /// <summary>
  /// An error whose provider hands no handler of its own goes to the service-wide handler; when
  /// that handler fails to show the message or send the report, the error stays unhandled.
  /// </summary>
  public class ExceptionServiceTests
  {
    /// <summary>
    /// Supplies the chosen resolution, no inner message and no report, and acts as its own product
    /// info. The error is therefore left to the service-wide handler.
    /// </summary>
    private sealed class Provider : IErrorInfoProvider, IProductInfo
    {
      public ErrorResolution Action;
      public ErrorResolution GetErrorKind(Exception exc, object sender) { return Action; }
      public string GetInnerMessage(Exception exc, object sender) { return null; }
      public IProductInfo GetProductInfo(Exception exc, object sender) { return this; }
      public string BuildReport(ErrorReportKind kind, Exception exc, object sender, IProductInfo licInfo) { return null; }
      public string GetCompany() { return "Company"; }
      public string GetName() { return "Product"; }
      public string GetTitle() { return "Product"; }
      public Version GetVersion() { return new Version(1, 0); }
      public ProductLevel GetLevel() { return ProductLevel.Alpha; }
      public string GetCopyright() { return ""; }
      public string GetUpdateInfoURL() { return ""; }
      public string GetNewsFeedURL() { return ""; }
    }

    /// <summary>
    /// Throws from both ShowMessage and SendReport, so each resolution path fails.
    /// </summary>
    private sealed class FailingHandler : IExceptionHandler
    {
      public void ShowMessage(string context, Exception exc, object sender) { throw new InvalidOperationException(); }
      public void SendReport(string context, Exception exc, object sender, IProductInfo licInfo, System.Collections.Generic.IList<IErrorInfoProvider> infoProviders) { throw new InvalidOperationException(); }
    }

    [Theory]
    [InlineData(ErrorResolution.CustomHandle)]
    [InlineData(ErrorResolution.DisplayMessage)]
    public void AFailedServiceWideHandlerLeavesTheErrorUnhandled(ErrorResolution action)
    {
      ExceptionService service = new ExceptionService(null);
      service.ExceptionHandler = new FailingHandler();
      service.AddProvider(new Provider { Action = action });
      Assert.False(service.HandleException(new ArgumentException("bad"), null));
    }
  }
}
