using System;
using Newtonsoft.Json;
using SQLite;

using Xamarin.Forms;

namespace ZaltaZo
{
    [Table(NameTable)]
    public class OperationToSend
    {
        [JsonIgnore]
        public const string NameTable = "OperationsToSend";

        [PrimaryKey]
        public string Key { get; set; }

        /// <summary>
        /// Indexed so queued operations can be looked up by group without scanning the table.
        /// </summary>
        [Indexed]
        public string KeyGroup { get; set; }

        public string KeyMembers { get; set; }

        public string KeyOp { get; set; }

        public void SetKey(string keyGroup, IDataService db)
        {
            this.KeyGroup = keyGroup;

            // KeyGroup must be set before this call because the next number is drawn per group and
            // table.
            var keyNum = db.DataServiceSync.GetNextId(this.KeyGroup, OperationToSend.NameTable);
            this.KeyOp = OperationToSend.FormatKey(keyNum, db);

            // The composite key is unique only if GetNextId never repeats a number within the same
            // group.
            this.Key = $"{KeyGroup}_{KeyOp}";
            this.DateCreated = DateTime.Now;
        }


        //"tasks", "chat-msg", "chat-vc"
        public string TypeOperation { get; set; }

        //Datos del objeto serializado
        public string JsonOperation { get; set; }

        public string ObjectName { get; set; }
        public string KeyObject { get; set; }
        //datos de envio de notificacion, en formato propio de la pagina:
        //          "usu1|usu2,usu3" (por rol, comillas extas separan rol)
        //          Task_usu1|Task_usu2,task_usu_3 (por asignado:Task_usu1 |task_usu2... , es opcional, task_ se puede evitar por default)
        //          unoXUno_usu1_usu2 (por key de combinacion 1X1)
        //          grupo_id-grupo|Task_usu1,Task_usu2,task_usu_3|usu1|chof3,ayu3 (por multilistado)
        public string ParametersToSend { get; set; } = string.Empty;

        //Entero que identifica el tipo de entidad qeu se esta enviado (ej: Reunion, Cita, Gasto)
        public string IdTypeGroup { get; set; } = string.Empty;

        public DateTime DateCreated { get; set; }

        public bool HasToSendNotification { get; set; }


        /// <summary>
        /// Prefixes "o" to the text form of the number, so KeyOp always starts with "o"; the db
        /// argument is not used here.
        /// </summary>
        static string FormatKey(long keyNum, IDataService db)
        {
            return "o" + Common.NumberText.NextId(keyNum);
        }
    }
}
