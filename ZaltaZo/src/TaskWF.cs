/*
 * Computes task workflow transitions as StateTaskObjEnum state ids, plus a task's finish flag and
 * icon and the info template for its workflow type. GetNextStep, GetCancelStep and GetBackStep are
 * stateless static functions. They use the data service for current-user and group-admin lookups
 * and compare WhenStart with the local clock. GetCanFinish reads the current user from
 * AppShellViewModel instead of a passed service. GetInterface maps a workflow type and subtype to
 * a template view, or to null when none applies.
 */
using System;
using ZaltaZo.Resx;
using Xamarin.Forms;

namespace ZaltaZo
{
    /// <summary>
    /// Retorna o próximo passo do fluxo de trabalho
    /// </summary>
    public class TaskWF
    {
        #region Icones
        /// <summary>
        /// Informação na tarefa
        /// </summary>
        public const string ICON_INFORMATION = "\uF64E";

        #endregion Icones

        /// <summary>
        /// Retorna o proximo estado, baseado no estado atual e se foi aceito ou finalizado
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="taskObj"></param>
        /// <param name="isAccept">Parametro se está aceitando a tarefa</param>
        /// <param name="isFinalize">Para se está finalizando a tarefa</param>
        /// <returns>o keyWF do proximo estado</returns>
        public static string GetNextStep(IDataService ds, TaskObj taskObj, bool isAccept, bool isFinalize)
        {
            // Unless the task is being finalized, a task whose start time has passed ends before
            // any other rule applies. For example, WhenStart one minute ago returns the ended id
            // even on accept.
            if (!isFinalize)
            {
                if (taskObj.WhenStart.HasValue)
                {
                    if (taskObj.WhenStart.Value < DateTime.Now)
                    {
                        return StateTaskObjEnum.GetStateEndedId();
                    }
                }
            }
            // A task without a group key is decided by who it is assigned to; isAccept and
            // isFinalize play no further part.
            if (string.IsNullOrEmpty(taskObj.KeyGroup))
            {
                //  para ser legal, um evento não pode ter participantes
                //  A Tarefa Origem não tem GRUPO
                if (ds.CurrentUser.KeyUser == taskObj.AssignedTo)
                {
                    //  Evento foi agendado por mim
                    //  Evento para daqui a alguns minutos
                    if (taskObj.TypeWF == TaskTypeWFEnum.Appointment)
                    {
                        // An appointment assigned to the current user that starts later is
                        // scheduled; any other task assigned to them is pending.
                        if (taskObj.WhenStart.HasValue && taskObj.WhenStart.Value > DateTime.Now)
                        {
                            return StateTaskObjEnum.GetStateScheduledId();
                        }
                    }
                    return StateTaskObjEnum.GetStatePendingId();
                }
                else
                {
                    //  Evento não foi agendado por mim. Evento veio de outra pessoa
                    return StateTaskObjEnum.GetStateProposalId();
                }
            }
            else
            if (isAccept)
            {
                //  Aceite
                if (taskObj.TypeWF == TaskTypeWFEnum.Appointment)
                {
                    // An accepted appointment stays scheduled while its start lies ahead; every
                    // other accepted task becomes pending.
                    if (taskObj.WhenStart.HasValue)
                        if (taskObj.WhenStart.Value > DateTime.Now)
                        {
                            return StateTaskObjEnum.GetStateScheduledId();
                        }
                }
                return StateTaskObjEnum.GetStatePendingId();
            }
            else
            if (isFinalize)
            {
                // Finalizar
                if (ds.DataServiceGroups.GetAdminKeyUser(taskObj.KeyMembers) == ds.CurrentUser.KeyUser)
                {
                    // When the group admin finalizes, the task ends directly.
                    return StateTaskObjEnum.GetStateEndedId();
                }
                else
                {
                    // For any other user, FinishAssigned decides: true ends the task, and false
                    // moves it to the in-control state.
                    if (taskObj.FinishAssigned)
                    {
                        return StateTaskObjEnum.GetStateEndedId();
                    }
                    else
                    {
                        return StateTaskObjEnum.GetStateInControlId();
                    }
                }
            }
            else
            {
                //  Apenas continuar
                if (taskObj.StateTaskObj == StateTaskObjEnum.GetStateEndedId() || taskObj.StateTaskObj == StateTaskObjEnum.GetStateCancelId())
                {
                    // On a plain continue, ended and cancelled are final, and the current state is
                    // returned unchanged.
                    return taskObj.StateTaskObj;
                }
                else
                {
                    // If the assignee's membership record has StateAccepted equal to "1", the task
                    // returns to proposal. A missing record skips this rule.
                    var gm = ds.DataServiceGroups.GetGroupMember(taskObj.KeyMembers, taskObj.AssignedTo);
                    if (gm != null && gm.StateAccepted == "1")
                    {
                        return StateTaskObjEnum.GetStateProposalId();
                    }
                    // Otherwise the same appointment timing rule as on accept decides between
                    // scheduled and pending.
                    if (taskObj.TypeWF == TaskTypeWFEnum.Appointment)
                    {
                        if (taskObj.WhenStart.HasValue)
                        {
                            if (taskObj.WhenStart.Value > DateTime.Now)
                            {
                                return StateTaskObjEnum.GetStateScheduledId();
                            }
                        }
                    }
                    return StateTaskObjEnum.GetStatePendingId();
                }
            }
        }

        /// <summary>
        /// Retorna o proximo passo para cancelar
        /// </summary>
        /// <param name="ds">DataService</param>
        /// <param name="taskObj">Classe da Tarefa</param>
        /// <returns></returns>
        public static string GetCancelStep(IDataService ds, TaskObj taskObj)
        {
            // The assignee can always cancel; anyone else can cancel only when FinishAssigned is
            // set.
            if (taskObj.AssignedTo == ds.CurrentUser.KeyUser)
            {
                //  Eu Agendei
                return StateTaskObjEnum.GetStateCancelId();
            }
            else
            {
                //  Alguém enviou pra mim
                if (taskObj.FinishAssigned)
                {
                    return StateTaskObjEnum.GetStateCancelId();
                }
            }
            // Returning the current state means the cancel attempt leaves the task as it is.
            return taskObj.StateTaskObj;
        }

        /// <summary>
        /// Retrona o proximo passo para voltar ao padrão
        /// </summary>
        /// <param name="ds">DataService</param>
        /// <param name="taskObj">Classe da Tarefa</param>
        /// <returns></returns>
        public static string GetBackStep(IDataService ds, TaskObj taskObj)
        {
            // A future appointment goes back to scheduled. Everything else, including an
            // appointment with no start or one already started, goes back to pending.
            if (taskObj.TypeWF == TaskTypeWFEnum.Appointment)
            {
                if (taskObj.WhenStart.HasValue)
                {
                    if (taskObj.WhenStart.Value > DateTime.Now)
                    {
                        return StateTaskObjEnum.GetStateScheduledId();
                    }
                }
            }
            return StateTaskObjEnum.GetStatePendingId();
        }

        /// <summary>
        /// Indica se pode Finalizar e Icone
        /// </summary>
        /// <param name="item">Task</param>
        /// <returns></returns>
        public static (bool canFinish, string iconFinish) GetCanFinish(TaskObj item)
        {
            // A proposal can never be finished and shows its task-type icon.
            if (item.StateTaskObj == StateTaskObjEnum.GetStateProposalId())
            {
                return (false, TypeGroupViewModel.GetIconTask(item));
            }
            else
            {
                // A task without an assignee falls through to (false, empty).
                if (!string.IsNullOrEmpty(item.AssignedTo))
                {
                    // The checks run in order, so cancelled, ended and scheduled tasks are never
                    // finishable, even for the assignee; each gets its own glyph.
                    if (item.StateTaskObj == StateTaskObjEnum.GetStateCancelId())
                    {
                        return (false, "\uF156");
                    }
                    else
                    if (item.StateTaskObj == StateTaskObjEnum.GetStateEndedId())
                    {
                        return (false, "\uF12C");
                    }
                    else
                     if (item.StateTaskObj == StateTaskObjEnum.GetStateScheduledId())
                    {
                        return (false, TypeGroupViewModel.GetIconTask(item));
                    }
                    else
                    if (item.AssignedTo == AppShellViewModel.DatabaseInstance.CurrentUser.KeyUser && item.FinishAutomatic == false)
                    {
                        // The assignee may finish by hand only when FinishAutomatic is off.
                        // Because this check comes before the in-control one, the assignee sees
                        // the finish icon even in that state.
                        return (true, "\uF130");
                    }
                    else
                    if (item.StateTaskObj == StateTaskObjEnum.GetStateInControlId())
                    {
                        return (false, "\uF51F");
                    }
                    else
                    {
                        return (false, TypeGroupViewModel.GetIconTask(item));
                    }
                }
            }
            return (false, string.Empty);
        }

        /// <summary>
        /// Retona o layout do template para o tipo do WF
        /// </summary>
        /// <param name="typeWF">Tipo de WF</param>
        /// <param name="typeSubWF">Sub tipo de WF</param>
        /// <returns></returns>
        public static ContentView GetInterface(TaskTypeWFEnum typeWF, TaskSubTypeEnum typeSubWF)
        {
            // Only appointments, reminders and simple tasks without a subtype get a template;
            // every other combination returns null, which callers must handle.
            switch (typeWF)
            {
                case TaskTypeWFEnum.Appointment:
                    return new TaskInfoAppointmentTemplate()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                    };

                case TaskTypeWFEnum.SimpleTask:
                    if (typeSubWF == TaskSubTypeEnum.None)
                    {
                        return new TaskInfoSimpleTemplate()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Start,
                        };
                    }
                    // A simple task with a subtype leaves the switch and reaches the null return.
                    break;

                case TaskTypeWFEnum.Reminder:
                    return new TaskInfoReminderTemplate()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Start,
                    };
            }
            return null;
        }
    }
}
