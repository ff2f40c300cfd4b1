namespace ZaltaZo
{
	/// <summary>
	/// enum que guarda os estados das tarefas.
	/// </summary>
	public  class StateTaskObjEnum
	{

		/// <summary>
		/// 1 proposta de tarefa, quem escolher manter que fica em homologação, quem rejeitar vai para status cancel.
		/// </summary>
		public static string GetStateProposalId() { return "1"; }

		/// <summary>
		/// 2 Tarefa pendente, de acordo com uma ou mais pessoas, ou aceita horário es local ou alteram horarios, local, etc.
		/// </summary>
		public static string GetStatePendingId() { return "2"; }

		/// <summary>
		/// 3: cancelada. 
		/// </summary>
		public static string GetStateCancelId() { return "3"; }

		/// <summary>
		/// 4: Expirou tarefa.
		/// </summary>
		public static string GetStateExpiredId() { return "4"; }

		/// <summary>
		/// 5: Em execução.
		/// </summary>
		public static string GetStateInControlId() { return "5"; }

		/// <summary>
		/// 6: Finalização com sucesso da tarefa.
		/// </summary>
		public static string GetStateEndedId() { return "6"; }

		/// <summary>
		/// 7 Agendado
		/// </summary>
		public static string GetStateScheduledId() { return "7"; }

		/// <summary>
		/// 1 proposta de tarefa, quem escolher manter que fica em homologação, quem rejeitar vai para status cancel.
		/// </summary>
		public static string GetStateProposalText() { return Resx.AppResources.TaskStateProposal; }

		/// <summary>
		/// 2 Tarefa pendente, de acordo com uma ou mais pessoas, ou aceita horário es local ou alteram horarios, local, etc.
		/// </summary>
		public static string GetStatePendingText() { return Resx.AppResources.TaskStatePending; }

		/// <summary>
		/// 3: cancelada. 
		/// </summary>
		public static string GetStateCancelText() { return Resx.AppResources.TaskStateCancel; }

		/// <summary>
		/// 4: Expirou tarefa.
		/// </summary>
		public static string GetStateExpiredText() { return Resx.AppResources.TaskStateExpired; }

		/// <summary>
		/// 5: Em execução.
		/// </summary>
		public static string GetStateInControlText() { return Resx.AppResources.TaskStateInControl; }

		/// <summary>
		/// 6: Finalização com sucesso da tarefa.
		/// </summary>
		public static string GetStateEndedText() { return Resx.AppResources.TaskStateEnded; }

		/// <summary>
		/// 7 Agendado
		/// </summary>
		public static string GetStateScheduledText() { return Resx.AppResources.TaskStateScheduled; }

		/// <summary>
		/// Retorna o texto a partir do codigo do estado da tarefa.
		/// </summary>
		public static string GetText(string id)
		{
			// Ids are compared as strings with ordinal equality, so " 1" or "01" match no state; a
			// null id also matches none.
			if (id == GetStateProposalId()) { return GetStateProposalText(); }
			if (id == GetStatePendingId()) { return GetStatePendingText(); }
			if (id == GetStateCancelId()) { return GetStateCancelText(); }
			if (id == GetStateExpiredId()) { return GetStateExpiredText(); }
			if (id == GetStateInControlId()) { return GetStateInControlText(); }
			if (id == GetStateEndedId()) { return GetStateEndedText(); }
			// Scheduled is checked last, but since each id is distinct the order of these tests
			// does not change the result.
			if (id == GetStateScheduledId()) { return GetStateScheduledText(); }
			// An unknown, null or empty code yields an empty label rather than an exception, so
			// callers can bind the result directly.
			return string.Empty;
		}
	}
}
