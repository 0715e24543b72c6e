/*
 * Yes/no question dialog: each button reports its answer to pressAction and then closes the
 * window.
 */
using System;
using System.Reactive;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.Dialogs.YesNo;

/// <summary>
/// Вопрос «да/нет»: ответ уходит в pressAction, окно закрывается
/// </summary>
public class YesNoViewModel : DialogViewModelBase
{
    public YesNoViewModel(IScreen screen, string title, string description, string yesButtonText, string noButtonText, Action<bool> pressAction) : base(screen)
    {
        Title = title;
        Description = description;
        YesButtonText = yesButtonText;
        NoButtonText = noButtonText;

        // Both commands share this, so pressAction always runs before the window closes; closing
        // the window any other way never calls pressAction.
        void Answer(bool isYes)
        {
            pressAction(isYes);
            Close();
        }

        YesCommand = ReactiveCommand.Create(() => Answer(true));
        NoCommand = ReactiveCommand.Create(() => Answer(false));
    }

    public string Title { get; }

    public string Description { get; }

    public string YesButtonText { get; }

    public string NoButtonText { get; }

    public ReactiveCommand<Unit, Unit> YesCommand { get; }

    public ReactiveCommand<Unit, Unit> NoCommand { get; }
}
