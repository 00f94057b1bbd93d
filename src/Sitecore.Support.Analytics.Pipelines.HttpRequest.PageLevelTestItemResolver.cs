/*
 * Replaces the request's context item with a page-level test variant during HTTP request
 * processing. In page-editor mode it stores test settings for the editor and uses the variant the
 * request points to. Otherwise, with security disabled, it finds the running test's combination
 * for this request and resolves the variant content for the first test variable. It then defers
 * saving that combination to the tracker's current page until the tracker is initialised.
 */
using System.Linq;
using Sitecore.Analytics;
using Sitecore.Analytics.Data.Items;
using Sitecore.Analytics.Testing;
using Sitecore.Analytics.Testing.TestingUtils;
using Sitecore.Diagnostics;
using Sitecore.Pipelines.HttpRequest;
using Sitecore.SecurityModel;
using Sitecore.Web;

namespace Sitecore.Support.Analytics.Pipelines.HttpRequest
{
  public class PageLevelTestItemResolver : Sitecore.Analytics.Pipelines.HttpRequest.PageLevelTestItemResolver
  {
    public override void Process(HttpRequestArgs args)
    {
      Assert.ArgumentNotNull(args, "args");
      // Without a resolved context item there is nothing to test, so this step does nothing.
      if (Context.Item == null)
      {
        return;
      }
      if (Context.PageMode.IsPageEditor)
      {
        // When the item has no page-level test definition of its own, the first test from
        // GetReferredTests is used instead.
        PageLevelTestDefinitionItem testItem = TestingUtil.GetPageLevelTestDefinitionItem(Context.Item) ?? TestingUtil.GetReferredTests(Context.Item).FirstOrDefault();
        if (testItem != null)
        {
          WebEditUtil.Testing.CurrentSettings = new WebEditUtil.Testing.TestSettings(testItem, WebEditUtil.Testing.TestType.Page, testItem.IsRunning);
          var testVariable = testItem.Variables.FirstOrDefault();
          if (testVariable != null)
          {
            var testVariant = GetContentItemFromRequest(testVariable);
            if (testVariant != null)
            {
              Context.Item = testVariant;
            }
          }
        }
        // Editor mode always returns here, so the combination lookup and tracker save below never
        // run while editing.
        return;
      }
      Profiler.StartOperation("Resolve variant of item.");
      try
      {
        PageLevelTestVariableItem variable;
        TestCombination testCombination;
        // Test lookups run with security disabled, and the disabler is disposed before the variant
        // content is fetched.
        using (new SecurityDisabler())
        {
          PageLevelTestDefinitionItem testItem = TestingUtil.GetPageLevelTestDefinitionItem(Context.Item);
          if (testItem == null)
          {
            return;
          }
          if (!testItem.IsRunning)
          {
            return;
          }
          // Each early return leaves Context.Item unchanged, so the original page is rendered.
          testCombination = TestingUtil.GetTestCombination(testItem);
          if (testCombination == null)
          {
            return;
          }
          Log.Info(string.Format("Item participate in AB/N test; TestSet item ID : '{0}'", testItem.ID), this);
          variable = testItem.Variables.FirstOrDefault();
          if (variable == null)
          {
            return;
          }
        }
        var item = GetContentItem(testCombination, variable);
        if (item != null)
        {
          // The handler reads Tracker.CurrentPage only when the tracker is initialised, so the
          // combination is saved against the page at that later point.
          TrackerEvents.OnTrackerInitialised += (obj, arg) => testCombination.SaveTo(Tracker.CurrentPage);
          Context.Item = item;
          return;
        }
        Log.Info("Data source Item for the variant is not found", this);
      }
      finally
      {
        // Runs on every exit from the try block, including the early returns, so each started
        // profiler operation is ended.
        Profiler.EndOperation();
      }
    }
  }
}
