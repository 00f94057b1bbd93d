// A plain stand-in for the web content host that calls this processor: only what src/ calls, over items held in memory.
using Sitecore.Analytics.Data.Items;
using Sitecore.Analytics.Testing;
using Sitecore.Pipelines.HttpRequest;

namespace Sitecore
{
  public static class Context
  {
    public static Item Item;
    public static Dictionary<string, string> QueryString = new();

    public static class PageMode
    {
      public static bool IsPageEditor;
    }
  }
}

namespace Sitecore.Analytics
{
  public class Page
  {
    public TestCombination TestCombination;
  }

  public static class Tracker
  {
    public static Page CurrentPage;
  }

  public static class TrackerEvents
  {
    public static event EventHandler OnTrackerInitialised;

    public static void StartTracking()
    {
      Tracker.CurrentPage = new();
      OnTrackerInitialised?.Invoke(null, EventArgs.Empty);
      OnTrackerInitialised = null;
    }
  }
}

namespace Sitecore.Analytics.Data.Items
{
  public class Item
  {
    public string ID;
    public PageLevelTestDefinitionItem PageLevelTest;
  }

  public class TestDefinitionItem : Item
  {
    public bool IsRunning;
  }

  public class PageLevelTestDefinitionItem : TestDefinitionItem
  {
    public List<PageLevelTestVariableItem> Variables = new();
  }

  public class PageLevelTestVariableItem : Item
  {
    public List<Item> Values = new();
  }
}

namespace Sitecore.Analytics.Testing
{
  public class TestCombination : Dictionary<PageLevelTestVariableItem, Item>
  {
    public void SaveTo(Page page) => page.TestCombination = this;
  }
}

namespace Sitecore.Analytics.Testing.TestingUtils
{
  public static class TestingUtil
  {
    public static List<PageLevelTestDefinitionItem> Tests = new();

    public static PageLevelTestDefinitionItem GetPageLevelTestDefinitionItem(Item item) => item.PageLevelTest;

    public static IEnumerable<PageLevelTestDefinitionItem> GetReferredTests(Item item) => Tests.Where(test => test.Variables.Any(variable => variable.Values.Contains(item)));

    public static TestCombination GetTestCombination(PageLevelTestDefinitionItem test)
    {
      var combination = new TestCombination();
      foreach (var variable in test.Variables)
      {
        combination[variable] = variable.Values[Random.Shared.Next(variable.Values.Count)];
      }
      return combination;
    }
  }
}

namespace Sitecore.Analytics.Pipelines.HttpRequest
{
  public abstract class PageLevelTestItemResolver
  {
    public abstract void Process(HttpRequestArgs args);

    protected Item GetContentItem(TestCombination combination, PageLevelTestVariableItem variable) => combination[variable];

    protected Item GetContentItemFromRequest(PageLevelTestVariableItem variable) => variable.Values.FirstOrDefault(value => value?.ID == Context.QueryString.GetValueOrDefault(variable.ID));
  }
}

namespace Sitecore.Diagnostics
{
  public static class Assert
  {
    public static void ArgumentNotNull(object argument, string name) => ArgumentNullException.ThrowIfNull(argument, name);
  }

  public static class Log
  {
    /// <summary>
    /// Writes only the message to the console and ignores owner, whereas Sitecore's Log.Info writes
    /// to its configured log files.
    /// </summary>
    public static void Info(string message, object owner) => Console.WriteLine(message);
  }

  public static class Profiler
  {
    /// <summary>
    /// Does nothing here, whereas Sitecore's Profiler records timing for the named operation until
    /// EndOperation is called.
    /// </summary>
    public static void StartOperation(string name)
    {
    }

    public static void EndOperation()
    {
    }
  }
}

namespace Sitecore.Pipelines.HttpRequest
{
  public class HttpRequestArgs
  {
  }
}

namespace Sitecore.SecurityModel
{
  public class SecurityDisabler : IDisposable
  {
    /// <summary>
    /// Empty here, whereas Sitecore's SecurityDisabler turns off security checks for the scope it
    /// wraps and restores them on Dispose.
    /// </summary>
    public void Dispose()
    {
    }
  }
}

namespace Sitecore.Web
{
  public static class WebEditUtil
  {
    public static class Testing
    {
      public static TestSettings CurrentSettings;

      public record TestSettings(TestDefinitionItem Test, TestType Type, bool IsRunning);

      public enum TestType
      {
        Page
      }
    }
  }
}
