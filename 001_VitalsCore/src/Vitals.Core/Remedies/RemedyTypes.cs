using System.Globalization;
using Vitals.Core.Text;

namespace Vitals.Core.Remedies;

/// <summary>Средство приборки: Scan строит план, Apply применяет его и пишет запись, Revert откатывает.</summary>
public interface IRemedy
{
    string Id { get; }
    UndoKind Undo { get; }   // как обратимо
    bool NeedsAdmin(RemedyPlan plan);
    bool UndoNeedsAdmin(RemedyRecord record) => false;

    RemedyPlan Scan();
    RemedyRecord Apply(RemedyPlan plan, IProgress<string>? progress = null, CancellationToken cancel = default);
    RemedyRecord Revert(RemedyRecord record);
}

/// <summary>Локализованные тексты средств.</summary>
public static class RemedyTexts
{
    public static string Title(string id, CultureInfo? c = null)
        => Texts.Get("remedy." + id + ".title", c ?? Texts.Current);

    public static string What(string id, CultureInfo? c = null)
        => Texts.Get("remedy." + id + ".what", c ?? Texts.Current);

    public static string UndoText(UndoKind k, CultureInfo? c = null)
        => Texts.Get($"remedy.undo.{k}", c ?? Texts.Current);

    /// <summary>Размер: до гигабайта в МБ, выше — в ГБ с одним знаком.</summary>
    internal static string Size(long bytes)
        => bytes < 1073741824
            ? Texts.WithUnit((bytes / 1048576.0).ToString("0", Texts.Current), "MB")
            : Texts.WithUnit((bytes / 1073741824.0).ToString("0.0", Texts.Current), "GB");
}
