/*
 * Builds the localized list of actions for one item and converts between those action labels and
 * short numeric string ids. The constructor fixes the item's type, role and flags. StateGroup and
 * Resend are plain properties that GetOptions reads, so callers must set them before calling it.
 * GetOptions chooses one fixed array of labels. GetId maps a label the user picked back to an id,
 * and GetText maps a stored id to the label for this instance. Most label methods read
 * AppResources.CultureTxt on every call and choose Spanish, French or English text. A separate
 * static helper builds a sentence saying whether a date, a time or both differ between two
 * nullable values.
 */
using System;
using ZaltaZo.Resx;

namespace ZaltaZo
{
    /// <summary>
    /// Builds the action menu for one group, contact, event, task or folder and maps each menu
    /// label to a stable id and back. Labels depend on the current culture, so an instance should
    /// be built and used under one culture.
    /// </summary>
    public class GroupOperationsEnum
    {
        /// <summary>
        /// Compared with the GroupBaseObj type constants in every label switch and in GetOptions. A
        /// value that matches no constant reaches no named case, so most labels fall back to "."
        /// and GetOptions uses the last menu of the admin or non-admin branch.
        /// </summary>
        private string _idTypeGroup = string.Empty;
        /// <summary>
        /// The first split in GetOptions. When it is true, no non-admin menu can be produced,
        /// whatever the ownership or source flags say.
        /// </summary>
        private bool _isAdmin;
        /// <summary>
        /// Read only in the non-admin folder branch of GetOptions, and only after the deleted and
        /// "Pub" checks have failed. For every other type it has no effect.
        /// </summary>
        private bool _isOwner;
        /// <summary>
        /// Read only for an admin of a normal group in state 0, where it cuts the menu down to
        /// clearing the chat. The state 1 admin branch does not check it.
        /// </summary>
        private bool _isPersonalGroup;
        /// <summary>
        /// Every comparison on this field uses string ==, which returns false for null. A null type
        /// therefore matches only the unguarded switch cases, such as the plain normal-group label.
        /// </summary>
        private string _taskType;
        /// <summary>
        /// Read only in the admin task branch, where it removes the conversion option for
        /// Appointment and SimpleTask tasks.
        /// </summary>
        private bool _isTaskRepeating;
        /// <summary>
        /// In GetOptions this is checked before StateGroup, so a deleted group or contact never
        /// gets archive options in either role.
        /// </summary>
        private bool _isDeletedFromServer;
        /// <summary>
        /// Read from AppResources once, here in the constructor. Most other labels are built again
        /// on every call, so only this label stays in the culture that was active when the instance
        /// was created.
        /// </summary>
        private string _convertTask = string.Empty;
        /// <summary>
        /// Only ever compared with the literal "Pub", both in the folder delete label and in the
        /// folder branches of GetOptions.
        /// </summary>
        private string _idTypeGroupSource = string.Empty;
        /// <summary>
        /// Inserted into the reenter and resend-invitation format strings. If it is null,
        /// string.Format writes nothing in its place.
        /// </summary>
        private string _nameGroup = string.Empty;

        /// <summary>
        /// typeTask is compared with TaskTypeWFEnum names in some places and with the literal "2"
        /// in others, so the same value has to fit both kinds of check.
        /// </summary>
        public GroupOperationsEnum(string idTypeGroup, string typeTask, bool isAdmin, bool isOwner, bool isPersonalGroup, string nameGroup, bool isTaskRepeat, bool isDeletedFromServer, string idTypeGroupSource)
        {
            // No argument is checked. Each value is stored as given and only examined later, when
            // a label method or GetOptions runs.
            _idTypeGroup = idTypeGroup;
            _isAdmin = isAdmin;
            _isOwner = isOwner;
            _isPersonalGroup = isPersonalGroup;
            _taskType = typeTask;
            _nameGroup = nameGroup;
            _isTaskRepeating = isTaskRepeat;
            _isDeletedFromServer = isDeletedFromServer;
            _idTypeGroupSource = idTypeGroupSource;
            // The conversion label is set only for Appointment and SimpleTask. Any other task type
            // leaves it empty, and an empty label then matches GetId("").
            if (typeTask == TaskTypeWFEnum.Appointment.ToString())
            {
                // The conversion label comes from a resource, so it follows whatever culture the
                // resource lookup uses, not the CultureTxt branches the other labels use.
                _convertTask = Resx.AppResources.TaskChangeToIndeterminateDate;
            }
            else if (typeTask == TaskTypeWFEnum.SimpleTask.ToString())
            {
                _convertTask = Resx.AppResources.TaskChagneToFixedDate;
            }
        }

        /// <summary>
        /// Compared with 0 and 1 in GetOptions to choose between Archive and Unarchive for groups
        /// and contacts. Any other value drops through to the shorter menus.
        /// </summary>
        public int StateGroup { get; set; }
        /// <summary>
        /// Read only for non-admin contacts in state 0, where it adds the resend-invitation option.
        /// </summary>
        public bool Resend { get; set; }

        /// <summary>
        /// These ids are fixed strings that GetId and GetText map to labels. Changing one breaks
        /// every stored or compared id.
        /// </summary>
        public string GetQuitGroupId()
        {
            return "1";
        }

        public string GetDeleteGroupId()
        {
            return "2";
        }

        public string GetChangeAdministratorId()
        {
            return "3";
        }

        public string GetArchiveId()
        {
            return "4";
        }

        public string GetUnarchiveId()
        {
            return "5";
        }
        /// <summary>
        /// Because the matching label is empty for any type other than Appointment or SimpleTask,
        /// GetText("6") returns an empty string for those types.
        /// </summary>
        public string GetToOtherTypeTaskId()
        {
            return "6";
        }
        public string GetClearChatId()
        {
            return "7";
        }
        /// <summary>
        /// The label for this id includes the contact noun and _nameGroup, so the same id yields
        /// different text for different instances.
        /// </summary>
        public string GetReSendInvitationId()
        {
            return "8";
        }
        public string GetReenterId()
        {
            return "9";
        }
        public string GetExportImagesId()
        {
            return "10";
        }
        public string GetExportFolderId()
        {
            return "11";
        }
        public string GetPrintId()
        {
            return "12";
        }
        /// <summary>
        /// A type not listed, or a type "3" task with no matching task type, falls through to ".".
        /// That placeholder is the same one other options use.
        /// </summary>
        public string GetQuitGroupText()
        {
            // CultureTxt is compared by exact string equality. A value such as a regional code, or
            // a different case, fails both the "es" and "fr" checks and gets English.
            if (AppResources.CultureTxt == "es")
            {
                switch (_idTypeGroup)
                {
                    // Folders have no leave action, so type "4" gets "delete for me" instead.
                    case GroupBaseObj.TYPEGROUP_FOLDER:
                        return "Eliminar para mi";
                    // This guarded case has to stay before the plain TYPEGROUP_NORMALGROUP case, or channels would
                    // get the group label.
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP when _taskType == "2":
                        return "Salir del canal";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP:
                        return "Salir del grupo";
                    case GroupBaseObj.TYPEGROUP_CONTACT:
                        return "Salir del contacto";
                    case GroupBaseObj.TYPEGROUP_MEETING:
                        return "Salir del evento";
                    // A task whose _taskType matches none of the three guarded cases finds no case
                    // at all. The switch is then left and the method ends at the final ".".
                    case GroupBaseObj.TYPEGROUP_TASK when _taskType == TaskTypeWFEnum.Appointment.ToString():
                        return "Salir de la actividad";
                    case GroupBaseObj.TYPEGROUP_TASK when _taskType == TaskTypeWFEnum.SimpleTask.ToString():
                        return "Salir de la tarea";
                    case GroupBaseObj.TYPEGROUP_TASK when _taskType == TaskTypeWFEnum.Reminder.ToString():
                        return "Salir del recordatorio";
                }
            }
            else if (AppResources.CultureTxt == "fr")
            {
                switch (_idTypeGroup)
                {
                    case GroupBaseObj.TYPEGROUP_FOLDER:
                        return "Supprimer pour moi";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP when _taskType == "2":
                        return "Quitter le canal";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP:
                        return "Quitter le groupe";
                    case GroupBaseObj.TYPEGROUP_CONTACT:
                        return "Sortir du contact";
                    case GroupBaseObj.TYPEGROUP_MEETING:
                        return "Quitter l\'événement";
                    case GroupBaseObj.TYPEGROUP_TASK when _taskType == TaskTypeWFEnum.Appointment.ToString():
                        return "Quitter l\'activité";
                    case GroupBaseObj.TYPEGROUP_TASK when _taskType == TaskTypeWFEnum.SimpleTask.ToString():
                        return "Quitter la tâche";
                    case GroupBaseObj.TYPEGROUP_TASK when _taskType == TaskTypeWFEnum.Reminder.ToString():
                        return "Quitter le rappel";
                }
            }
            else
            {
                // This English switch handles every culture except exact "es" or "fr", so adding a
                // language means adding another branch before this else.
                switch (_idTypeGroup)
                {
                    case GroupBaseObj.TYPEGROUP_FOLDER:
                        return "Delete for me";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP when _taskType == "2":
                        return "Leave the channel";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP:
                        return "Leave the group";
                    case GroupBaseObj.TYPEGROUP_CONTACT:
                        return "Delete contact";
                    case GroupBaseObj.TYPEGROUP_MEETING:
                        return "Leave the event";
                    case GroupBaseObj.TYPEGROUP_TASK when _taskType == TaskTypeWFEnum.Appointment.ToString():
                        return "Leave the activity";
                    case GroupBaseObj.TYPEGROUP_TASK when _taskType == TaskTypeWFEnum.SimpleTask.ToString():
                        return "Leave the task";
                    case GroupBaseObj.TYPEGROUP_TASK when _taskType == TaskTypeWFEnum.Reminder.ToString():
                        return "Leave the reminder";
                }
            }

            // This line is reached only when the chosen switch found no case. That happens for an
            // unknown type or for a task with an unmatched task type.
            return ".";
        }

        public string GetDeleteGroupText()
        {
            // Unlike the other label methods, every switch here has a default case. So each branch
            // returns from inside its switch, and the English switch at the end returns for every
            // input.
            if (AppResources.CultureTxt == "es")
            {
                switch (_idTypeGroup)
                {
                    // For type "4", a "Pub" source gets the publication label. It has to come
                    // before the plain folder case.
                    case GroupBaseObj.TYPEGROUP_FOLDER when _idTypeGroupSource == "Pub":
                        return "Eliminar publicación";
                    case GroupBaseObj.TYPEGROUP_FOLDER:
                        return "Eliminar carpeta";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP when _taskType == "2":
                        return "Eliminar canal";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP:
                        return "Eliminar grupo";
                    // Contacts have no delete label, so "." is returned.
                    case GroupBaseObj.TYPEGROUP_CONTACT:
                        return ".";
                    case GroupBaseObj.TYPEGROUP_MEETING:
                        return "Eliminar evento";
                    case GroupBaseObj.TYPEGROUP_TASK when _taskType == TaskTypeWFEnum.Appointment.ToString():
                        return "Eliminar actividad";
                    case GroupBaseObj.TYPEGROUP_TASK when _taskType == TaskTypeWFEnum.SimpleTask.ToString():
                        return "Eliminar tarea";
                    case GroupBaseObj.TYPEGROUP_TASK when _taskType == TaskTypeWFEnum.Reminder.ToString():
                        return "Eliminar recordatorio";
                    default:
                        return ".";
                }
            }

            // Runs only when the Spanish branch did not return. Any culture other than "es" or
            // "fr" falls to the English switch below.
            if (AppResources.CultureTxt == "fr")
            {
                switch (_idTypeGroup)
                {
                    case GroupBaseObj.TYPEGROUP_FOLDER when _idTypeGroupSource == "Pub":
                        return "Supprimer la publication";
                    case GroupBaseObj.TYPEGROUP_FOLDER:
                        return "Supprimer le dossier";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP when _taskType == "2":
                        return "Supprimer le canal";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP:
                        return "Supprimer le groupe";
                    case GroupBaseObj.TYPEGROUP_CONTACT:
                        return ".";
                    case GroupBaseObj.TYPEGROUP_MEETING:
                        return "Supprimer l\'événement";
                    case GroupBaseObj.TYPEGROUP_TASK when _taskType == TaskTypeWFEnum.Appointment.ToString():
                        return "Supprimer l\'activité";
                    case GroupBaseObj.TYPEGROUP_TASK when _taskType == TaskTypeWFEnum.SimpleTask.ToString():
                        return "Supprimer la tâche";
                    case GroupBaseObj.TYPEGROUP_TASK when _taskType == TaskTypeWFEnum.Reminder.ToString():
                        return "Supprimer le rappel";
                    default:
                        return ".";
                }
            }
            // Reached only when CultureTxt is neither "es" nor "fr". No return follows, because
            // the default case covers every other value.
            switch (_idTypeGroup)
            {
                case GroupBaseObj.TYPEGROUP_FOLDER when _idTypeGroupSource == "Pub":
                    return "Delete publication";
                case GroupBaseObj.TYPEGROUP_FOLDER:
                    return "Delete folder";
                case GroupBaseObj.TYPEGROUP_NORMALGROUP when _taskType == "2":
                    return "Delete channel";
                case GroupBaseObj.TYPEGROUP_NORMALGROUP:
                    return "Delete group";
                case GroupBaseObj.TYPEGROUP_CONTACT:
                    return ".";
                case GroupBaseObj.TYPEGROUP_MEETING:
                    return "Delete event";
                case GroupBaseObj.TYPEGROUP_TASK when _taskType == TaskTypeWFEnum.Appointment.ToString():
                    return "Delete activity";
                case GroupBaseObj.TYPEGROUP_TASK when _taskType == TaskTypeWFEnum.SimpleTask.ToString():
                    return "Delete task";
                case GroupBaseObj.TYPEGROUP_TASK when _taskType == TaskTypeWFEnum.Reminder.ToString():
                    return "Delete reminder";
                default:
                    return ".";
            }
        }

        /// <summary>
        /// Unlike the type-specific labels, this resource string is the same for every type. GetId
        /// therefore maps it to "3" no matter which menu showed it.
        /// </summary>
        public string GetChangeAdministratorText()
        {
            return Resx.AppResources.GroupChangeAdmin;
        }

        /// <summary>
        /// GetOptions asks for this label only for normal groups and contacts in state 0. The "."
        /// results here are reached only through GetText("4") or the comparisons in GetId.
        /// </summary>
        public string GetArchiveText()
        {
            // Archiving only applies to groups, channels and contacts. Folders, events and tasks
            // get ".".
            if (AppResources.CultureTxt == "es")
            {
                switch (_idTypeGroup)
                {
                    case GroupBaseObj.TYPEGROUP_FOLDER:
                    case GroupBaseObj.TYPEGROUP_MEETING:
                    case GroupBaseObj.TYPEGROUP_TASK:
                        return ".";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP when _taskType == "2":
                        return "Archivar canal";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP:
                        return "Archivar grupo";
                    case GroupBaseObj.TYPEGROUP_CONTACT:
                        return "Archivar contacto";
                }
            }
            else if (AppResources.CultureTxt == "fr")
            {
                switch (_idTypeGroup)
                {
                    case GroupBaseObj.TYPEGROUP_FOLDER:
                    case GroupBaseObj.TYPEGROUP_MEETING:
                    case GroupBaseObj.TYPEGROUP_TASK:
                        return ".";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP when _taskType == "2":
                        return "Archiver le canal";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP:
                        return "Archiver le groupe";
                    case GroupBaseObj.TYPEGROUP_CONTACT:
                        return "Archiver le contact";
                }
            }
            else
            {
                switch (_idTypeGroup)
                {
                    case GroupBaseObj.TYPEGROUP_FOLDER:
                    case GroupBaseObj.TYPEGROUP_MEETING:
                    case GroupBaseObj.TYPEGROUP_TASK:
                        return ".";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP when _taskType == "2":
                        return "Archive channel";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP:
                        return "Archive group";
                    case GroupBaseObj.TYPEGROUP_CONTACT:
                        return "Archive contact";
                }
            }

            return ".";
        }

        /// <summary>
        /// Mirrors GetArchiveText case by case. GetOptions uses it in place of the archive label
        /// whenever StateGroup is 1.
        /// </summary>
        public string GetUnarchiveText()
        {
            if (AppResources.CultureTxt == "es")
            {
                switch (_idTypeGroup)
                {
                    case GroupBaseObj.TYPEGROUP_FOLDER:
                    case GroupBaseObj.TYPEGROUP_MEETING:
                    case GroupBaseObj.TYPEGROUP_TASK:
                        return ".";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP when _taskType == "2":
                        return "Desarchivar canal";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP:
                        return "Desarchivar groupo";
                    case GroupBaseObj.TYPEGROUP_CONTACT:
                        return "Desarchivar contacto";
                }
            }
            else if (AppResources.CultureTxt == "fr")
            {
                switch (_idTypeGroup)
                {
                    case GroupBaseObj.TYPEGROUP_FOLDER:
                    case GroupBaseObj.TYPEGROUP_MEETING:
                    case GroupBaseObj.TYPEGROUP_TASK:
                        return ".";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP when _taskType == "2":
                        return "Désarchiver le canal";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP:
                        return "Désarchiver le groupe";
                    case GroupBaseObj.TYPEGROUP_CONTACT:
                        return "Désarchiver le contact";
                }
            }
            else
            {
                switch (_idTypeGroup)
                {
                    case GroupBaseObj.TYPEGROUP_FOLDER:
                    case GroupBaseObj.TYPEGROUP_MEETING:
                    case GroupBaseObj.TYPEGROUP_TASK:
                        return ".";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP when _taskType == "2":
                        return "Unarchive channel";
                    case GroupBaseObj.TYPEGROUP_NORMALGROUP:
                        return "Unarchive group";
                    case GroupBaseObj.TYPEGROUP_CONTACT:
                        return "Unarchive contact";
                }
            }

            return ".";
        }

        /// <summary>
        /// Empty unless the constructor saw an Appointment or SimpleTask type.
        /// </summary>
        public string GetToOtherTypeTaskText()
        {
            return _convertTask;
        }

        /// <summary>
        /// Folders use "comments" as the noun and everything else uses "messages". Both are
        /// lower-cased to fit inside the format string.
        /// </summary>
        public string GetClearChatText()
        {
            // Folder type is checked by plain string equality with the constant, the same test
            // GetOptions uses to select the folder menus.
            if (_idTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
            {
                // ToLower uses the current culture's casing rules. The lowered noun fills the
                // format's first placeholder.
                return string.Format(AppResources.MessagesClear, AppResources.FolderComments.ToLower());
            }
            return string.Format(AppResources.MessagesClear, AppResources.TitleMessages.ToLower());
        }

        public string GetReSendInvitationText()
        {
            // The contact noun is passed as argument 0 and the group name as argument 1. If the
            // resource format refers to any index above 1, string.Format throws a FormatException.
            return string.Format(AppResources.GroupDialog2ResendInvitation, AppResources.Contact.ToLower(), _nameGroup);
        }

        public string GetReenterText()
        {
            // Only _nameGroup is supplied, so the resource format may use index 0 only. A higher
            // index makes string.Format throw.
            return string.Format(AppResources.GroupReenter, _nameGroup);
        }

        public string GetExportImagesText()
        {
            return AppResources.FolderExportImages;
        }

        public string GetExportFolderText()
        {
            return AppResources.FolderExport;
        }

        public string GetPrintText()
        {
            return AppResources.FolderPrint;
        }

        /// <summary>
        /// Builds the menu shown to the user. Checks run in order: admin first, then folder, then
        /// deleted-from-server, then state. An item matched earlier hides the later branches, so a
        /// reorder changes menus.
        /// </summary>
        public string[] GetOptions()
        {
            // Left unassigned here. Every branch below assigns it, which the compiler requires
            // before the return at the end.
            string[] options;
            if (_isAdmin)
            {
                // For an admin, the folder check comes before the deleted check. A deleted folder
                // therefore keeps a folder menu rather than the two-item deleted menu used for
                // other types.
                if (_idTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
                {
                    // Only a deleted "Pub" folder gets Reenter. Other folders keep the full folder
                    // menu whether deleted or not.
                    if (_isDeletedFromServer && _idTypeGroupSource == "Pub")
                    {
                        // Same five items as the other admin folder menu, with Reenter added as
                        // the sixth and last item.
                        options = new[] {GetPrintText(), GetDeleteGroupText(), GetClearChatText(), GetExportImagesText(), GetExportFolderText(), GetReenterText()};
                    }
                    else
                    {
                        options = new[] {GetPrintText(), GetDeleteGroupText(), GetClearChatText(), GetExportImagesText(), GetExportFolderText()};
                    }
                }
                else if (_isDeletedFromServer)
                {
                    // For an admin, any deleted item that is not a folder gets only delete and
                    // reenter, whatever its StateGroup or task type.
                    options = new[] {GetDeleteGroupText(), GetReenterText()};
                }
                else if (_idTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP && StateGroup == 0)
                {
                    // A personal group only offers clearing the chat.
                    if (_isPersonalGroup)
                    {
                        options = new[] {GetClearChatText()};
                    }
                    else
                    {
                        // Administrators of an active group get delete and change-admin rather
                        // than the quit label a non-admin sees.
                        options = new[]
                        {
                            GetChangeAdministratorText(), GetDeleteGroupText(), GetArchiveText(),
                            GetClearChatText()
                        };
                    }
                }
                else if (_idTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP && StateGroup == 1)
                {
                    // This branch applies only to normal groups. An admin contact in state 1 falls
                    // through to the final else and never sees an unarchive option.
                    options = new[]
                        {GetChangeAdministratorText(), GetDeleteGroupText(), GetUnarchiveText(), GetClearChatText()};
                }
                else
                {
                    // Events, contacts and types outside the listed constants all reach this else.
                    // An admin contact gets the three-item menu at the end, whose delete label is
                    // "." for contacts.
                    if (_idTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
                    {
                        // Conversion to the other task type is offered only for non-repeating
                        // Appointment or SimpleTask tasks.
                        if (_taskType == TaskTypeWFEnum.Appointment.ToString() ||
                            _taskType == TaskTypeWFEnum.SimpleTask.ToString())
                        {
                            // A repeating task skips the conversion option, so its menu matches
                            // the plain three-item admin menu.
                            if (_isTaskRepeating)
                            {
                                options = new[] {GetChangeAdministratorText(), GetDeleteGroupText(), GetClearChatText()
                                };
                            }
                            else
                            {
                                // The conversion label sits between delete and clear chat. For
                                // Appointment and SimpleTask types it is never empty, so no blank
                                // item appears.
                                options = new[]
                                {
                                    GetChangeAdministratorText(), GetDeleteGroupText(),
                                    GetToOtherTypeTaskText(), GetClearChatText()
                                };
                            }
                        }
                        else
                        {
                            // Reached by Reminder tasks and by any other task type. Because the
                            // delete label for an unmatched task type is ".", such tasks show a
                            // "." item.
                            options = new[] {GetChangeAdministratorText(), GetDeleteGroupText(), GetClearChatText()};
                        }
                    }
                    else
                    {
                        options = new[] {GetChangeAdministratorText(), GetDeleteGroupText(), GetClearChatText()};
                    }
                }
            }
            else
            {
                // The folder menu for a non-admin depends on ownership and source. Only a deleted
                // folder or an owned one can be deleted.
                if (_idTypeGroup == GroupBaseObj.TYPEGROUP_FOLDER)
                {
                    // For a non-admin, deletion from the server is checked first. It outranks both
                    // the "Pub" source and ownership, and it drops the export-folder item.
                    if (_isDeletedFromServer)
                    {
                        options = new[] {GetPrintText(), GetDeleteGroupText(), GetClearChatText(), GetExportImagesText()};

                    }
                    else if (_idTypeGroupSource == "Pub")
                    {
                        // A non-admin on a live "Pub" folder gets the quit label, which for
                        // folders reads "Delete for me" in English, instead of the folder delete
                        // label.
                        options = new[] {GetPrintText(), GetQuitGroupText(), GetClearChatText(), GetExportImagesText()};

                    }
                    else if (_isOwner)
                    {
                        options = new[] {GetPrintText(), GetDeleteGroupText(), GetClearChatText(), GetExportImagesText(), GetExportFolderText()};
                    }
                    else
                    {
                        // A non-owner of a private, live folder can only print, clear comments and
                        // export images. There is no delete or quit item.
                        options = new[] {GetPrintText(), GetClearChatText(), GetExportImagesText()};
                    }
                }
                else if (_isDeletedFromServer)
                {
                    // A non-admin on any deleted item that is not a folder gets a single item. For
                    // a contact that item is ".", since contacts have no delete label.
                    options = new[] {GetDeleteGroupText()};
                }
                else if (_idTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP && StateGroup == 0)
                {
                    // The quit label here resolves to the channel or group wording, depending on
                    // whether _taskType is "2".
                    options = new[] {GetQuitGroupText(), GetArchiveText(), GetClearChatText()};
                }
                else if (_idTypeGroup == GroupBaseObj.TYPEGROUP_NORMALGROUP && StateGroup == 1)
                {
                    // Identical to the state 0 menu, except that unarchive replaces archive.
                    options = new[] {GetQuitGroupText(), GetUnarchiveText(), GetClearChatText()};
                }
                else if (_idTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT && StateGroup == 0)
                {
                    // Resending an invitation is offered only for active (state 0) contacts with
                    // Resend set.
                    if (Resend)
                        options = new[] {GetQuitGroupText(), GetArchiveText(), GetClearChatText(), GetReSendInvitationText()};
                    else
                        options = new[] {GetQuitGroupText(), GetArchiveText(), GetClearChatText()};

                }
                else if (_idTypeGroup == GroupBaseObj.TYPEGROUP_CONTACT && StateGroup == 1)
                {
                    options = new[] {GetQuitGroupText(), GetUnarchiveText(), GetClearChatText()};
                }

                else
                {
                    // Reached by non-admin events and tasks, and by groups or contacts whose
                    // StateGroup is neither 0 nor 1. For those groups and contacts the archive
                    // option disappears.
                    options = new[] {GetQuitGroupText(), GetClearChatText()};
                }
            }
            // The returned array is built fresh on every call, so a caller may change it without
            // affecting later menus.
            return options;
        }

        /// <summary>
        /// Reverse lookup from a shown label to its id. The first label that matches wins, so when
        /// two labels share the text (for example both "." or both empty) the earlier id is
        /// returned. Text that matches nothing gives an empty string.
        /// </summary>
        public string GetId(string textSate)
        {
            // Each comparison rebuilds its label from the current fields and culture. For an event
            // in English, the archive label is ".", so GetId(".") returns "4" before the delete
            // check for ".".
            if (textSate == GetQuitGroupText())
            {
                return GetQuitGroupId();
            }

            // A non-admin English contact shows "Delete contact" as its quit label. That text
            // matches here at the first check and yields "1", even though the contact's delete
            // label is ".".
            if (textSate == GetDeleteGroupText())
            {
                return GetDeleteGroupId();
            }

            if (textSate == GetChangeAdministratorText())
            {
                return GetChangeAdministratorId();
            }

            if (textSate == GetArchiveText())
            {
                return GetArchiveId();
            }

            if (textSate == GetUnarchiveText())
            {
                return GetUnarchiveId();
            }

            if (textSate == GetToOtherTypeTaskText())
            {
                return GetToOtherTypeTaskId();
            }

            // Clear chat is checked after conversion. If the conversion label were ever empty and
            // a caller passed "", the empty string would stop at "6" before reaching this check.
            if (textSate == GetClearChatText())
            {
                return GetClearChatId();
            }

            if (textSate == GetReSendInvitationText())
            {
                return GetReSendInvitationId();
            }

            if (textSate == GetReenterText())
            {
                return GetReenterId();
            }

            if (textSate == GetExportImagesText())
            {
                return GetExportImagesId();
            }

            if (textSate == GetExportFolderText())
            {
                return GetExportFolderId();
            }
            if (textSate == GetPrintText())
            {
                return GetPrintId();
            }
            // Returned for any text not produced by this instance. That includes a label built
            // under another culture or for other field values, which therefore maps to no id.
            return string.Empty;
        }

        /// <summary>
        /// Turns an id back into the label for this instance's current context. An unknown id gives
        /// an empty string.
        /// </summary>
        public string GetText(string id)
        {
            // Ids are matched by exact ordinal equality, so values like "01" or " 1" are not
            // recognised and give an empty string. GetText(GetId(label)) can return a different
            // label when two labels share text.
            if (id == GetQuitGroupId())
            {
                return GetQuitGroupText();
            }

            if (id == GetDeleteGroupId())
            {
                return GetDeleteGroupText();
            }

            if (id == GetChangeAdministratorId())
            {
                return GetChangeAdministratorText();
            }

            if (id == GetArchiveId())
            {
                return GetArchiveText();
            }

            if (id == GetUnarchiveId())
            {
                return GetUnarchiveText();
            }

            if (id == GetToOtherTypeTaskId())
            {
                return GetToOtherTypeTaskText();
            }

            if (id == GetClearChatId())
            {
                return GetClearChatText();
            }

            if (id == GetReSendInvitationId())
            {
                return GetReSendInvitationText();
            }

            if (id == GetReenterId())
            {
                return GetReenterText();
            }

            if (id == GetExportImagesId())
            {
                return GetExportImagesText();
            }

            if (id == GetExportFolderId())
            {
                return GetExportFolderText();
            }

            if (id == GetPrintId())
            {
                return GetPrintText();
            }

            return string.Empty;
        }

        /// <summary>
        /// Builds a notice that the date or time of an item has changed. It returns an empty string
        /// when both values are null or equal.
        /// </summary>
        public static string GetTextDateHourChanged(string idTypeGroup, TaskTypeWFEnum typeWF, DateTime? dateTime1, DateTime? dateTime2)
        {
            // Both null means there is nothing to compare, so no notice is built.
            if (dateTime1 == null && dateTime2 == null)
            {
                return string.Empty;
            }

            // Equality here compares the full DateTime tick value. Values that differ only in
            // milliseconds pass this check but later get mode 0.
            if (dateTime1 != null && dateTime2 != null && dateTime1.Value == dateTime2.Value)
            {
                return string.Empty;
            }

            string textDateHourChanged = string.Empty;
            int modeChange = 0; //0-No change 1-Date Changed 2-Hour Changed 3-Date & Hour Changed
            // A date set or cleared on one side counts only as a date change, because there is no
            // time on the null side to compare.
            if (dateTime1 == null && dateTime2 != null || dateTime1 != null && dateTime2 == null)
            {
                // One side null and the other set lands here. At this point the null cases are
                // fully handled, so the .Value reads in the later branches cannot hit a null.
                modeChange = 1;
            }
            else if (dateTime1.Value.Year != dateTime2.Value.Year || dateTime1.Value.Month != dateTime2.Value.Month ||
                     dateTime1.Value.Day != dateTime2.Value.Day)
            {
                // Different calendar day plus a different hour, minute or second gives mode 3. For
                // example, 09:00 one day and 10:00 the next. The same 09:00 on two different days
                // gives mode 1.
                if (dateTime1.Value.Hour != dateTime2.Value.Hour || dateTime1.Value.Minute != dateTime2.Value.Minute ||
                    dateTime1.Value.Second != dateTime2.Value.Second)
                {
                    modeChange = 3;
                }
                else
                {
                    modeChange = 1;
                }
            }
            else if (dateTime1.Value.Hour != dateTime2.Value.Hour || dateTime1.Value.Minute != dateTime2.Value.Minute ||
                     dateTime1.Value.Second != dateTime2.Value.Second)
            {
                // Same day with only the clock changed, for example 09:00 to 09:30, gives mode 2.
                modeChange = 2;
            }

            // Mode stays 0 only when day, hour, minute and second all match but the ticks differ,
            // for example a change of 500 milliseconds. Such a change produces no notice.
            if (modeChange == 0)
            {
                return string.Empty;
            }

            // Each mode picks an opening phrase that ends in "de "/"of ". The noun and the closing
            // verb phrase are appended afterwards.
            if (modeChange == 1)
            {
                if (AppResources.CultureTxt == "es")
                {
                    textDateHourChanged = "La fecha de ";
                }
                else if (AppResources.CultureTxt == "fr")
                {
                    textDateHourChanged = "La date de ";
                }
                else
                {
                    textDateHourChanged = "The date of ";
                }
            }
            else if (modeChange == 2)
            {
                if (AppResources.CultureTxt == "es")
                {
                    textDateHourChanged = "La hora de ";
                }
                else if (AppResources.CultureTxt == "fr")
                {
                    textDateHourChanged = "L'heure de ";
                }
                else
                {
                    textDateHourChanged = "The time of ";
                }
            }
            else
            {
                if (AppResources.CultureTxt == "es")
                {
                    textDateHourChanged = "La fecha y la hora de ";
                }
                else if (AppResources.CultureTxt == "fr")
                {
                    textDateHourChanged = "La date et l\'heure de ";
                }
                else
                {
                    textDateHourChanged = "The date and time of ";
                }
            }

            // For types other than "2" and "3", or a type "3" task with no known task type, no
            // noun is added. The sentence then ends straight after "of ".
            if (idTypeGroup == GroupBaseObj.TYPEGROUP_MEETING)
            {
                // The event noun depends only on idTypeGroup. typeWF is ignored for this type.
                if (AppResources.CultureTxt == "es")
                {
                    textDateHourChanged += "este evento";
                }
                else if (AppResources.CultureTxt == "fr")
                {
                    textDateHourChanged += "cet événement";
                }
                else
                {
                    textDateHourChanged += "this event";
                }
            }
            else if (idTypeGroup == GroupBaseObj.TYPEGROUP_TASK)
            {
                // typeWF is compared as an enum value here, not by its name as in the instance
                // methods. So this helper does not depend on the string passed to the constructor.
                if (typeWF == TaskTypeWFEnum.Appointment)
                {
                    if (AppResources.CultureTxt == "es")
                    {
                        textDateHourChanged += "está actividad";
                    }
                    else if (AppResources.CultureTxt == "fr")
                    {
                        textDateHourChanged += "cette activité";
                    }
                    else
                    {
                        textDateHourChanged += "this activity";
                    }
                    
                }
                else if (typeWF == TaskTypeWFEnum.SimpleTask)
                {
                    if (AppResources.CultureTxt == "es")
                    {
                        textDateHourChanged += "está tarea";
                    }
                    else if (AppResources.CultureTxt == "fr")
                    {
                        textDateHourChanged += "cette tâche";
                    }
                    else
                    {
                        textDateHourChanged += "this task";
                    }
                    
                }

                // This is a separate if rather than an else-if. It cannot add a second noun,
                // because typeWF holds only one value at a time.
                if (typeWF == TaskTypeWFEnum.Reminder)
                {
                    if (AppResources.CultureTxt == "es")
                    {
                        textDateHourChanged += "este recordatorio";
                    }
                    else if (AppResources.CultureTxt == "fr")
                    {
                        textDateHourChanged += "ce rappel";
                    }
                    else
                    {
                        textDateHourChanged += "this reminder";
                    }
                    
                }
            }
            // The closing phrase is appended in every case. For example, an event whose date alone
            // changed, under an English culture, yields "The date of this event has been changed."
            if (AppResources.CultureTxt == "es")
            {
                textDateHourChanged += " ha sido cambiada.";
            }
            else if (AppResources.CultureTxt == "fr")
            {
                textDateHourChanged += " a été modifiée.";
            }
            else
            {
                textDateHourChanged += " has been changed.";
            }

            // The result is never empty at this point. Every mode from 1 to 3 sets an opening
            // phrase, and the closing phrase is always appended.
            return textDateHourChanged;
        }


    }
}
