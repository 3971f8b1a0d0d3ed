// Stand-in for what the WebView2 host gives a BlazorWebView page (window.external and the start of
// Blazor), injected into the host page by LoopbackWebView: the messages go over a WebSocket to the
// app's process on 127.0.0.1.
(() => {
  const socket = new WebSocket(`ws://${location.host}/_bwv?page=${encodeURIComponent(location.href)}`);
  const waiting = [], receivers = [];
  const send = m => socket.readyState === WebSocket.OPEN ? socket.send(m) : waiting.push(m);
  socket.onopen = () => waiting.splice(0).forEach(m => socket.send(m));
  socket.onmessage = e => {
    if (e.data.startsWith('__host:navigate:')) location.href = e.data.substring(16);
    else if (e.data === '__host:reload') location.reload();
    else receivers.forEach(r => r(e.data));
  };
  window.external = { sendMessage: send, receiveMessage: r => receivers.push(r) };
  window.addEventListener('load', () => send('__host:loaded'));
  // The MAUI host page loads blazor.webview.js with autostart="false" and leaves the start to the host.
  document.addEventListener('DOMContentLoaded', () => {
    const script = document.querySelector('script[src$="blazor.webview.js"]');
    if (script && script.getAttribute('autostart') === 'false') Blazor.start();
  });
  // As in a BlazorWebView, a link to another site opens outside the app's page instead of replacing it.
  document.addEventListener('click', e => {
    const link = e.target.closest && e.target.closest('a[href]');
    if (link && !link.target && new URL(link.href, location.href).origin !== location.origin) {
      e.preventDefault();
      window.open(link.href, '_blank', 'noopener');
    }
  });
  // AreBrowserAcceleratorKeysEnabled = false: the browser's own keys do nothing; the page still sees them.
  if (!__acceleratorKeys__) {
    window.addEventListener('keydown', e => {
      const ctrl = e.ctrlKey || e.metaKey, k = e.key.toLowerCase();
      if (['f3', 'f5', 'f7', 'f12', 'browserback', 'browserforward', 'browserrefresh'].includes(k)
          || (ctrl && ['r', 'f', 'g', 'p', 's', 'u', 'o', '+', '-', '=', '0'].includes(k))
          || (ctrl && e.shiftKey && ['i', 'j', 'c'].includes(k))
          || (e.altKey && ['arrowleft', 'arrowright'].includes(k))) e.preventDefault();
    });
  }
})();
