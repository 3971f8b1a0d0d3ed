// For InstallUpdatePanel: reports the Page Visibility API's hidden/shown changes to .NET
// (dotnetRef[method](hidden)), so the update follow loop pauses while the tab is hidden.

export function subscribe(dotnetRef, method) {
  const report = () => dotnetRef.invokeMethodAsync(method, document.hidden).catch(() => { });
  document.addEventListener('visibilitychange', report);
  if (document.hidden) report(); // already hidden when the panel came up
  return { dispose: () => document.removeEventListener('visibilitychange', report) };
}
