/*
 * Runs a background loop that polls the Synapse service for notifications about every 100 ms and
 * applies each one to the DomainStore. Start launches the loop once, and a continuation clears
 * _checkTask when the loop ends; Stop only cancels, while StopWithWait also polls until _checkTask
 * is null or a timeout passes. Errors are sorted into temporary ones, which set a temporary error
 * state and retry after 5 s, and halting ones, which set a fatal error state and stop the loop. A
 * successful pass clears the temporary error state.
 */
using Microsoft.Extensions.Logging;
using NorraTo.Application.Exceptions;
using NorraTo.Application.Services.SynapseService;
using NorraTo.Application.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;

namespace NorraTo.Application.Services
{
    public class SynapseServiceNotifyChecker : IDisposable
    {
        private readonly ILogger<SynapseServiceNotifyChecker> _logger;
        private readonly ISynapseService _synapseService;
        private readonly DomainStore _domainStore;
        /// <summary>
        /// Recreated by each Start; cancelling it ends the loop.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// Holds the continuation of the loop, not the loop itself; it is non-null from Start until
        /// ClearCheckTask runs and serves as the running flag.
        /// </summary>
        private Task _checkTask;
        /// <summary>
        /// Pause between polls, 100 ms or about 10 Hz, and also the poll step of WaitCheckTaskEnd.
        /// </summary>
        private const int INTERVAL_BETWEEN_NOTIFY_LOOP = 100;
        private const int INTERVAL_NOTIFY_LOOP_ON_TEMP_PROBLEM = 5000;

        public SynapseServiceNotifyChecker(ILogger<SynapseServiceNotifyChecker> logger, ISynapseService synapseService, DomainStore domainStore)
        {
            _logger = logger;
            _synapseService = synapseService;
            _domainStore = domainStore;
        }

        /// <summary>
        /// Only requests cancellation; it does not wait for the loop to end.
        /// </summary>
        public void Dispose()
        {
            _cts?.Cancel();
        }

        public void Start()
        {
            _logger.LogDebug("Запуск процесса проверки нотификаций");

            // A second Start while a loop still runs throws; a restart works once ClearCheckTask
            // has reset _checkTask.
            if (_checkTask != null)
            {
                throw new Exception("Проверка нотификаций уже была запущена");
            }

            _cts = new CancellationTokenSource();
            //тут нельзя делать await - иначе метод не отдаст управление
            _checkTask = CheckNotifyLooper(_cts.Token)
                .ContinueWith(ClearCheckTask);
        }

        public void Stop()
        {
            _logger.LogDebug("Остановка процесса проверки нотификаций");
            _cts?.Cancel();
        }

        public async Task StopWithWait(TimeSpan? timeOut)
        {
            Stop();

            using CancellationTokenSource cts = timeOut != null
                ? new CancellationTokenSource(timeOut.Value)
                : new CancellationTokenSource();

            // Waiting ends when the loop has cleared _checkTask or when the timeout cancels the
            // token; the timeout is swallowed, so the method returns normally either way, and a
            // null timeout waits without limit.
            try
            {
                await WaitCheckTaskEnd(cts.Token);
            }
            catch (OperationCanceledException)
            {
                //нечего делать - можно попробовать дождаться как-то иначе - но нам этот таймаут важнее
            }
        }

        private void ClearCheckTask(Task task)
        {
            // Runs however the loop ended (cancelled, faulted or after break) and marks the
            // checker as stopped.
            _checkTask = null;
        }

        private async Task WaitCheckTaskEnd(CancellationToken cancellationToken)
        {
            await Task.Yield();

            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (_checkTask == null)
                {
                    return;
                }

                await Task.Delay(INTERVAL_BETWEEN_NOTIFY_LOOP);
            }
        }

        private async Task CheckNotifyLooper(CancellationToken cancellationToken)
        {
            await Task.Yield();

            while (true)
            {
                // This check sits outside the try blocks, so the throw ends the loop and cancels
                // the task; a Stop from the halt handlers takes effect here on the next pass.
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    try
                    {
                        await CheckNotify(cancellationToken);
                        _domainStore.State.ClearTempError();
                    }
                    catch (NotifyCheckerTemporaryProblemException e)
                    {
                        // A failure caused by stopping is not reported; continue jumps straight to
                        // the cancellation check, which then ends the loop.
                        if (cancellationToken.IsCancellationRequested)
                            continue;//запрос прерван остановкой - это не проблема сервиса
                        _logger.LogError(e, $"Временная проблема при обработке нотификаций. Продолжаем попытки");
                        _domainStore.State.SetTempError();
                        await Task.Delay(INTERVAL_NOTIFY_LOOP_ON_TEMP_PROBLEM);
                        continue;
                    }
                    catch (NotifyCheckerHaltException e)
                    {
                        _logger.LogError(e, $"Критичная проблема при обработке нотификаций. Требуется перезапуск");
                        _domainStore.State.SetFatalError();
                        Stop();
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, $"Неожиданная ошибка при проверке нотификаций. Требуется перезапуск");
                        _domainStore.State.SetFatalError();
                        Stop();
                    }
                }
                catch (Exception e)//максимально общая ловушка если что-то глобально пошло не так
                {
                    // Reached only when a handler above throws, for example from logging or a
                    // state setter; break ends the loop without cancellation.
                    _logger.LogError(e, $"Неожиданная ошибка при обработке исключительной ситуации. Совсем плохо :(((");
                    break;
                }

                await Task.Delay(INTERVAL_BETWEEN_NOTIFY_LOOP);//обрабатываем события с частой 10 Гц
            }
        }

        private async Task CheckNotify(CancellationToken cancellationToken)
        {
            List<NotifyBase> notifies = new List<NotifyBase>();

            try
            {
                notifies = await _synapseService.GetNotifications(cancellationToken);
            }
            catch (SynapseCallErrorException e)
            {
                // HTTP 401 or 500 and serialization or unexpected-data problems halt the checker;
                // any other Synapse call error is retried as temporary.
                if (e.HttpStatusCode == 401 || e.HttpStatusCode == 500 || e.SpecificProblem == SynapseCallErrorException.RequestProcessProblem.SerializationError || e.SpecificProblem == SynapseCallErrorException.RequestProcessProblem.UnexpectedData)
                {
                    throw new NotifyCheckerHaltException(e);
                }
                else
                {
                    throw new NotifyCheckerTemporaryProblemException(e);
                }
            }
            catch (HttpRequestException e)
            {
                // Transport failures halt, while any other exception, including cancellation
                // during the call, counts as temporary.
                throw new NotifyCheckerHaltException(e);
            }
            catch (Exception e)
            {
                throw new NotifyCheckerTemporaryProblemException(e);
            }

            try
            {
                if (notifies.Count > 0)
                {
                    _logger.LogDebug("Получено {Count} новых уведомлений", notifies.Count);
                }

                // Notifications are applied one by one in received order; if one fails, those
                // before it stay applied, the rest of the batch is dropped and the checker halts.
                foreach (var notify in notifies)
                {
                    _logger.LogDebug("Начинаем обработку уведомления {Notify}", notify);

                    notify.ValidateAndPrepare(_domainStore);
                    notify.Process(_domainStore);
                }
            }
            catch (Exception e)
            {
                throw new NotifyCheckerHaltException(e);
            }
        }

        /// <summary>
        /// Marker types that select the looper's catch block; the inner exception holds the real
        /// cause.
        /// </summary>
        private class NotifyCheckerTemporaryProblemException : Exception
        {
            public NotifyCheckerTemporaryProblemException(Exception inner)
                : base("temporary problem", inner)
            { }
        }

        private class NotifyCheckerHaltException : Exception
        {
            public NotifyCheckerHaltException(Exception inner)
                : base("halt problem", inner)
            { }
        }
    }
}
