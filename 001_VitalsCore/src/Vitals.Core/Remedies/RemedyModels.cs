namespace Vitals.Core.Remedies;

/// <summary>Один пункт приборки, который пользователь видит в списке.</summary>
public sealed record RemedyItem
{
    public required string Id { get; init; }
    public required string Label { get; init; }    // человеческое название
    public string Detail { get; init; } = "";
    public long Bytes { get; init; }               // сколько вернётся
    public bool Selected { get; init; } = true;    // пользователь может снять галочку
    public bool Locked { get; init; }              // не трогаем
    public string? LockedReason { get; init; }     // почему не трогаем
    public bool NeedsAdmin { get; init; }          // пункт потянет UAC?
    /// <summary>Человеческая подсказка «что это».</summary>
    public string? Hint { get; init; }
}

/// <summary>Пакет приборки: средство и список пунктов.</summary>
public sealed record RemedyPlan
{
    public required string RemedyId { get; init; }
    public DateTime Created { get; init; } = DateTime.Now;
    public required IReadOnlyList<RemedyItem> Items { get; init; }

    /// <summary>Что получит пользователь.</summary>
    public required string Summary { get; init; }

    /// <summary>Предупреждение к плану, если есть.</summary>
    public string? Warning { get; init; }

    /// <summary>Нечего делать: ни один незакреплённый пункт не выбран.</summary>
    public bool NothingToDo => Items.All(static i => !i.Selected || i.Locked);

    /// <summary>Часть пунктов потребует перезагрузки.</summary>
    public bool NeedsReboot { get; init; }

    public IEnumerable<RemedyItem> ToApply => Items.Where(static i => i.Selected && !i.Locked);

    public RemedyPlan WithSelection(IReadOnlySet<string> selectedIds)
        => this with { Items = Items.Select(i => i with { Selected = selectedIds.Contains(i.Id) }).ToList() };
}

/// <summary>Запись о применённой приборке.</summary>
public sealed record RemedyRecord
{
    public string Id { get; init; } = Guid.NewGuid().ToString("N");
    public required string RemedyId { get; init; }
    public DateTime Applied { get; init; } = DateTime.Now;
    public required bool Success { get; init; }

    /// <summary>Итог одной фразой.</summary>
    public required string Result { get; init; }

    public long BytesFreed { get; init; }
    public IReadOnlyList<string> Changed { get; init; } = [];   // что сменилось
    public IReadOnlyList<string> Failed { get; init; } = [];    // что сделать не вышло

    /// <summary>Данные для отмены.</summary>
    public Dictionary<string, string> UndoData { get; init; } = new();

    public bool CanUndo { get; init; }
    public DateTime? Undone { get; init; }      // null — в силе
    public string? RestorePoint { get; init; }  // id точки, если была
    public bool NeedsReboot { get; init; }      // часть — без ребута не заработает
}
