// For ExcelReportButton: the registration ids of the report tables (ReportExportTable's hidden
// span[data-rx]) in the order they are on the screen, within the dialog holding the button or
// else the whole page.

export function order(el) {
  const root = el?.closest?.('.mud-dialog') ?? document;
  return [...root.querySelectorAll('[data-rx]')]
    .map(s => parseInt(s.getAttribute('data-rx'), 10))
    .filter(n => Number.isInteger(n) && n > 0);
}
