/*
 * Simulates one request through the src resolver for a page running a test whose variable has
 * values a and b, then prints the resulting item and the tracked value; passing editor plus an ID
 * requests that value through the query string.
 */
#:project src
using Sitecore;
using Sitecore.Analytics;
using Sitecore.Analytics.Data.Items;
using Sitecore.Support.Analytics.Pipelines.HttpRequest;

var variable = new PageLevelTestVariableItem { ID = "v", Values = { new() { ID = "a" }, new() { ID = "b" } } };
Context.Item = new() { ID = "page", PageLevelTest = new() { ID = "test", IsRunning = true, Variables = { variable } } };
if (args is ["editor", var id])
{
  Context.PageMode.IsPageEditor = true;
  Context.QueryString[variable.ID] = id;
}
new PageLevelTestItemResolver().Process(new());
TrackerEvents.StartTracking();
Console.WriteLine($"page: {Context.Item.ID}; tracked: {Tracker.CurrentPage.TestCombination?[variable].ID ?? "none"}");
