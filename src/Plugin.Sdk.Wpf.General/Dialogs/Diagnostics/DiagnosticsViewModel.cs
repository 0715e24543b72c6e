/*
 * Shows a fixed list of diagnostic entries under a title and description, with a single button
 * that closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using ReactiveUI;
using TerminalMonitoring.Sdk.Models;

namespace Plugin.Sdk.Wpf.Dialogs.Diagnostics;

/// <summary>
/// Список диагностических записей, которые вернул diagnosticAction, и кнопка, закрывающая окно
/// </summary>
public class DiagnosticsViewModel : DialogViewModelBase
{
    public DiagnosticsViewModel(IScreen screen, string title, string description, string continueButtonText, Func<IEnumerable<DiagnosticItem>> diagnosticAction) : base(screen)
    {
        Title = title;
        Description = description;
        ContinueButtonText = continueButtonText;
        // diagnosticAction runs once, here in the constructor, and its result is copied to a list.
        // Later changes in its source are not shown, and an exception from it fails construction.
        Items = diagnosticAction().ToList();

        ContinueCommand = ReactiveCommand.Create(Close);
    }

    public string Title { get; }

    public string Description { get; }

    public string ContinueButtonText { get; }

    public IReadOnlyList<DiagnosticItem> Items { get; }

    public ReactiveCommand<Unit, Unit> ContinueCommand { get; }
}
