/*
 * These xUnit tests drive the resolver through Request, which sets editor mode and the context
 * item, runs Process and then starts tracking, so each test can check both the replaced
 * Context.Item and what tracking saved. xUnit gives every test a fresh instance, so the variable
 * and page fields start empty. Context, Tracker and TestingUtil are static, though, so values such
 * as the query string entry persist from one test into the next.
 */
#:package xunit.v3@3.2.2
#:project ../src
using Sitecore;
using Sitecore.Analytics;
using Sitecore.Analytics.Data.Items;
using Sitecore.Analytics.Testing.TestingUtils;
using Sitecore.Support.Analytics.Pipelines.HttpRequest;
using Sitecore.Web;
using Xunit;

public class PageLevelTestItemResolverTests
{
  PageLevelTestVariableItem variable = new() { ID = "v" };
  Item page = new() { ID = "page" };

  void Request(bool isPageEditor)
  {
    Context.PageMode.IsPageEditor = isPageEditor;
    Context.Item = page;
    new PageLevelTestItemResolver().Process(new());
    // Runs after Process because StartTracking invokes the OnTrackerInitialised handlers once and
    // then clears them, so a handler added later would never run.
    TrackerEvents.StartTracking();
  }

  [Fact]
  public void VisitorGetsVariantTrackedOnceTrackingStarts()
  {
    variable.Values.Add(new() { ID = "b" });
    page.PageLevelTest = new() { IsRunning = true, Variables = { variable } };
    Request(false);
    Assert.Equal("b", Context.Item.ID);
    // Same checks that the tracked value is the very item object now in Context.Item, not merely
    // one with an equal ID.
    Assert.Same(Context.Item, Tracker.CurrentPage.TestCombination[variable]);
  }

  [Theory]
  [InlineData(false)]
  [InlineData(true)]
  public void VisitorKeepsPageWhenTestStoppedOrVariantGone(bool isRunning)
  {
    // With isRunning true the only value is null, so there is no variant to serve; with false, b
    // exists but the test is stopped.
    variable.Values.Add(isRunning ? null : new() { ID = "b" });
    page.PageLevelTest = new() { IsRunning = isRunning, Variables = { variable } };
    Request(false);
    Assert.Same(page, Context.Item);
    Assert.Null(Tracker.CurrentPage.TestCombination);
  }

  [Fact]
  public void EditorTakesReferringTestAndRequestedVariant()
  {
    variable.Values.AddRange([page, new() { ID = "b" }]);
    var test = new PageLevelTestDefinitionItem { IsRunning = true, Variables = { variable } };
    // The empty first test has no variables, so GetReferredTests finds only test, whose variable
    // lists page among its values.
    TestingUtil.Tests = [new(), test];
    Context.QueryString["v"] = "b";
    Request(true);
    Assert.Equal(new(test, WebEditUtil.Testing.TestType.Page, true), WebEditUtil.Testing.CurrentSettings);
    Assert.Equal("b", Context.Item.ID);
  }
}
