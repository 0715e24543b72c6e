/*
 * Runs actions one at a time on a background thread and merges calls that arrive while one is
 * running. A single pending slot keeps only the newest action, which runs right after the current
 * one; older pending actions are discarded. For example, if A is running and B then C arrive, C
 * runs after A and B never runs. Execute returns at once, and the worker thread keeps looping
 * until the slot is empty.
 */
using System;
using System.Threading;
using Serilog;

namespace Plugin.App.Services;

public class SyncLastCallExecutor
{
    private readonly ILogger _logger;
    private readonly string _executorName;

    /// <summary>
    /// These three fields are read and written only inside _lock, which Execute and the worker loop
    /// share.
    /// </summary>
    private bool _isRunning;
    private Action? _lastPendingCall;
    private string? _lastPendingContext;

    private readonly object _lock = new();

    public SyncLastCallExecutor(ILogger logger, string executorName = "Executor")
    {
        _logger = logger;
        _executorName = executorName ?? "Executor";
    }

    /// <summary>
    /// Вызывает произвольное действие. Если метод уже выполняется,
    /// запоминает самый последний вызов, чтобы выполнить его сразу после текущего.
    /// </summary>
    /// <param name="action">Метод для выполнения (Action)</param>
    /// <param name="context">Контекст вызова (для логов)</param>
    public void Execute(Action action, string context)
    {
        if (action is null)
            return;

        context ??= string.Empty;
        _logger.Debug("[{Name}] Новый вызов: {Context}", _executorName, context);

        // The flag carries the decision made under the lock, so the thread is started outside it.
        var startMethod = false;
        lock (_lock)
        {
            if (_isRunning)
            {
                _lastPendingCall = action;
                _lastPendingContext = context;
                _logger.Debug("[{Name}] Выполнение занято, сохранили как последний: {Context}", _executorName, context);
                return;
            }

            _isRunning = true;
            startMethod = true;
        }

        if (startMethod)
        {
            new Thread(() =>
            {
                var bAction = action;
                var bContext = context;

                while (true)
                {
                    _logger.Debug("[{Name}] Начало выполнения: {Context}", _executorName, bContext);
                    try
                    {
                        bAction();
                        _logger.Debug("[{Name}] Завершено выполнение: {Context}", _executorName, bContext);
                    }
                    catch (Exception ex)
                    {
                        // A failing action is logged and the loop still moves on to any pending
                        // call, so one exception does not stop later work.
                        _logger.Error(
                            ex,
                            "[{Name}] Ошибка при выполнении '{Context}': {Message}",
                            _executorName,
                            bContext,
                            ex.Message);
                    }

                    // Проверяем, есть ли отложенный вызов
                    lock (_lock)
                    {
                        // Clearing _isRunning under the same lock that Execute checks means a new
                        // call either lands in the pending slot before this check or starts a
                        // fresh thread after it, never neither.
                        if (_lastPendingCall == null)
                        {
                            _isRunning = false;
                            _logger.Debug("[{Name}] Отложенных вызовов нет — завершаем выполнение", _executorName);
                            break;
                        }

                        // Берём отложенный вызов
                        bAction = _lastPendingCall;
                        bContext = _lastPendingContext ?? string.Empty;
                        _lastPendingCall = null;
                        _lastPendingContext = null;

                        _logger.Debug("[{Name}] Переключаемся на отложенный вызов: {Context}", _executorName, bContext);
                    }
                }
            })
            { IsBackground = true }.Start();
        }
    }
}
