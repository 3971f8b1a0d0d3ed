// For ReportTabs: after a tab change, scrolls the tabs' box back into view when its top has
// gone above the window (or below it), so the newly chosen tab's content is read from its start.

export function reveal(box) {
  requestAnimationFrame(() => {
    if (!box?.isConnected) return;
    const top = box.getBoundingClientRect().top;
    if (top < 0 || top > window.innerHeight - 48) box.scrollIntoView({ block: 'start', behavior: 'smooth' });
  });
}
