// For SupportTextFormat: wraps (or unwraps) the textarea's selection in the support text's plain
// markers - *bold*, _italic_, __underline__, ~strike~, {red}colour{/red}, "- " list lines - and
// binds Ctrl+B / Ctrl+I / Ctrl+U inside the box.

const MARKS = { bold: '*', italic: '_', underline: '__', strike: '~' };
const listeners = new Map();
let nextId = 0;

const box = sel => {
  const el = document.querySelector(sel);
  return el instanceof HTMLTextAreaElement && !el.disabled && !el.readOnly ? el : null;
};

/** Replaces [from, to) with text as an edit (so undo and Blazor's bindings see it), then selects [a, b). */
function replace(ta, from, to, text, a, b) {
  ta.focus();
  ta.setSelectionRange(from, to);
  const done = text ? document.execCommand('insertText', false, text) : from === to || document.execCommand('delete');
  if (!done) { ta.setRangeText(text, from, to); ta.dispatchEvent(new Event('input', { bubbles: true })); }
  ta.setSelectionRange(a, b);
  ta.dispatchEvent(new Event('change', { bubbles: true }));
  return true;
}

function wrap(ta, open, close) {
  const v = ta.value, s = ta.selectionStart, e = ta.selectionEnd, sel = v.slice(s, e);
  // Already wrapped just outside the selection: take the markers off.
  if (v.slice(s - open.length, s) === open && v.slice(e, e + close.length) === close && !(open === '_' && (v[s - 2] === '_' || v[e + 1] === '_')))
    return replace(ta, s - open.length, e + close.length, sel, s - open.length, e - open.length);
  // The selection itself carries the markers: take them off.
  if (sel.length >= open.length + close.length && sel.startsWith(open) && sel.endsWith(close) && !(open === '_' && sel.startsWith('__')))
    return replace(ta, s, e, sel.slice(open.length, sel.length - close.length), s, e - open.length - close.length);
  return replace(ta, s, e, open + sel + close, s + open.length, e + open.length);
}

/** Bold, italic, underline or strike on the selection. */
export function formatBox(sel, kind) {
  const ta = box(sel), m = MARKS[kind];
  return !!(ta && m) && wrap(ta, m, m);
}

/** A text colour ({red}…{/red}) on the selection. */
export function colourBox(sel, name) {
  const ta = box(sel);
  return !!(ta && /^[a-z]+$/.test(name ?? '')) && wrap(ta, `{${name}}`, `{/${name}}`);
}

/** Puts "- " before each selected line, or takes it off when every line has it. */
export function listBox(sel) {
  const ta = box(sel);
  if (!ta) return false;
  const v = ta.value;
  const from = v.lastIndexOf('\n', ta.selectionStart - 1) + 1;
  let to = v.indexOf('\n', ta.selectionEnd - (ta.selectionEnd > ta.selectionStart && v[ta.selectionEnd - 1] === '\n' ? 1 : 0));
  if (to < 0) to = v.length;
  const lines = v.slice(from, to).split('\n');
  const listed = lines.filter(l => l.trim()).every(l => l.startsWith('- ')) && lines.some(l => l.trim());
  const text = lines.map(l => listed ? l.replace(/^- /, '') : (l.trim() || lines.length === 1) ? '- ' + l : l).join('\n');
  return replace(ta, from, to, text, from, from + text.length);
}

/** Binds the formatting shortcuts to the textareas inside the element `into` selects. */
export function attach(into) {
  const id = ++nextId;
  const handler = e => {
    if (!(e.ctrlKey || e.metaKey) || e.altKey || e.shiftKey) return;
    const kind = { b: 'bold', i: 'italic', u: 'underline' }[e.key.toLowerCase()];
    const ta = e.target;
    if (!kind || !(ta instanceof HTMLTextAreaElement) || !ta.closest(into)) return;
    e.preventDefault();
    if (!ta.disabled && !ta.readOnly) wrap(ta, MARKS[kind], MARKS[kind]);
  };
  document.addEventListener('keydown', handler, true);
  listeners.set(id, handler);
  return id;
}

export function detach(id) {
  document.removeEventListener('keydown', listeners.get(id), true);
  listeners.delete(id);
}
