using System.Text;
using System.Text.Json;

namespace JalsaLix.Waiter.App;

/// <summary>
/// Отдаёт till.log службе порциями и помнит, докуда служба его приняла. 15.03.2026
/// </summary>
internal sealed class TillLogShipper
{
    /// <summary>
    /// Chunk sizes are counted in bytes read from the file, not in characters.
    /// </summary>
    private const int LanBytes = 32 * 1024;
    private const int RelayBytes = 16 * 1024;

    /// <summary>
    /// Без сохранённого курсора отдаётся только этот хвост журнала, а не весь till.log. 15.03.2026
    /// </summary>
    private const long FirstRunBacklog = 256 * 1024;

    /// <summary>
    /// После отказа службы журнал снова предлагается не раньше, чем через этот срок. 16.03.2026
    /// </summary>
    private static readonly TimeSpan OfferAgain = TimeSpan.FromMinutes(10);

    private readonly string _logPath;
    private readonly string _cursorPath;
    private Cursor? _cursor;
    private long _outEnd;
    private bool _refused;
    private DateTime _refusedUtc;
    private readonly object _gate = new();

    public TillLogShipper(string folder)
    {
        _logPath = Path.Combine(folder, "till.log");
        _cursorPath = Path.Combine(folder, "log-shipped.json");
    }

    /// <summary>После последнего Take в журнале осталось ещё не отданное. 15.03.2026</summary>
    public bool Behind { get; private set; }

    /// <summary>
    /// Очередная порция журнала целыми строками; null — отдавать нечего. Курсор сдвигается
    /// только в <see cref="Answered"/>. 15.03.2026
    /// </summary>
    public string? Take(bool viaRelay)
    {
        lock (_gate)
        {
            // Whatever Take last handed out is dropped, so only the newest chunk can move the
            // cursor.
            _outEnd = 0;
            Behind = false;
            // After a refusal, nothing is offered until ten minutes have passed.
            if (_refused && DateTime.UtcNow - _refusedUtc < OfferAgain) return null;
            try
            {
                var info = new FileInfo(_logPath);
                if (!info.Exists) return null;
                var c = _cursor ??= LoadCursor(info);
                // Файл короче курсора или создан заново — читать с начала.
                if (info.Length < c.Offset || CreatedTicksOf(info) != c.CreatedTicks)
                    c = _cursor = new Cursor { Offset = 0, CreatedTicks = CreatedTicksOf(info) };
                if (info.Length == c.Offset) return null;
                var max = viaRelay ? RelayBytes : LanBytes;
                var buffer = new byte[(int)Math.Min(info.Length - c.Offset, max)];
                using (var stream = new FileStream(_logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    stream.Seek(c.Offset, SeekOrigin.Begin);
                    var total = 0;
                    while (total < buffer.Length)
                    {
                        var n = stream.Read(buffer, total, buffer.Length - total);
                        if (n == 0) break;
                        total += n;
                    }
                    if (total < buffer.Length) Array.Resize(ref buffer, total);
                }
                // Только целыми строками; строку длиннее порции отдаём как есть, иначе она не уйдёт никогда.
                var nl = Array.LastIndexOf(buffer, (byte)'\n');
                // With no newline: a short buffer is a partial line still being written and waits;
                // a full buffer is sent whole.
                var take = nl < 0 ? (buffer.Length < max ? 0 : buffer.Length) : nl + 1;
                if (take == 0) return null;
                _outEnd = c.Offset + take;
                // Behind tells the caller to ask again soon.
                Behind = info.Length > _outEnd;
                return Encoding.UTF8.GetString(buffer, 0, take);
            }
            catch
            {
                return null; // ошибка чтения журнала наружу не выходит
            }
        }
    }

    /// <summary>
    /// Ответ службы на порцию из <see cref="Take"/>: принята (<paramref name="logTaken"/>) — курсор
    /// сдвигается и сохраняется; нет — журнал не предлагается в течение <see cref="OfferAgain"/>.
    /// </summary>
    public void Answered(bool logTaken)
    {
        var spoken = false;
        lock (_gate)
        {
            if (!logTaken)
            {
                // Only the first refusal in a row is logged.
                spoken = !_refused;
                _refused = true;
                _refusedUtc = DateTime.UtcNow;
            }
            else
            {
                if (_refused) TillHost.Log("The service keeps this till's log again");
                _refused = false;
                // The cursor only ever moves forward; a stale or empty end is ignored.
                if (_outEnd > 0 && _cursor is not null && _outEnd > _cursor.Offset)
                {
                    _cursor.Offset = _outEnd;
                    SaveCursor(_cursor);
                }
            }
            _outEnd = 0;
        }
        if (spoken) TillHost.Log("The service does not keep this till's log (an older service, or switched off there): not sending it");
    }

    /// <summary>
    /// Forgets the chunk in flight without moving the cursor, so it is sent again next time.
    /// </summary>
    public void Lost() { lock (_gate) _outEnd = 0; }

    /// <summary>
    /// Сохранённый курсор, а без него — начало первой целой строки в последних
    /// <see cref="FirstRunBacklog"/> байтах журнала.
    /// 15.03.2026
    /// </summary>
    private TillLogShipper.Cursor LoadCursor(FileInfo info)
    {
        try
        {
            if (File.Exists(_cursorPath))
            {
                var c = JsonSerializer.Deserialize<Cursor>(File.ReadAllText(_cursorPath));
                if (c is not null) return c;
            }
        }
        catch
        {
        }
        var offset = Math.Max(0, info.Length - FirstRunBacklog);
        if (offset > 0)
        {
            try
            {
                using var stream = new FileStream(_logPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                stream.Seek(offset, SeekOrigin.Begin);
                while (stream.ReadByte() is >= 0 and not (byte)'\n') offset++;
                // Steps past the newline itself; at the end of the file this can run one past the
                // length, which Math.Min corrects.
                offset++;
            }
            catch
            {
                offset = 0; // хвост не прочитался — отдать журнал целиком
            }
        }
        return new Cursor { Offset = Math.Min(offset, info.Length), CreatedTicks = CreatedTicksOf(info) };
    }

    /// <summary>
    /// Время создания файла: новый файл на том же пути читается с начала.
    /// 15.03.2026
    /// </summary>
    // Elsewhere .NET has no creation time (it reads the last change, moved by every line): only a shorter file counts.
    private static long CreatedTicksOf(FileInfo info) => OperatingSystem.IsWindows() ? info.CreationTimeUtc.Ticks : 0;

    private void SaveCursor(Cursor cursor)
    {
        try
        {
            var tmp = _cursorPath + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(cursor));
            File.Move(tmp, _cursorPath, overwrite: true);
        }
        catch
        {
            // курсор не сохранился — после перезапуска порция может уйти ещё раз
        }
    }

    private sealed class Cursor { public long Offset { get; set; } public long CreatedTicks { get; set; } }
}
