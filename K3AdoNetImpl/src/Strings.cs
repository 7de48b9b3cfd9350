/*
 * Russian message texts shared by both recordset classes: messages for a missing database, a bad
 * position or a bad field, and the text handed to RepeatAction. The fields are static and
 * writable, so assigning one changes the message everywhere it is used later.
 */
namespace K3AdoNetImpl
{
    public class Strings
    {
        public static string STR_NO_DATABASE = "Не установлена база данных";

        public static string STR_UNKNOWN_TYPE = "Неизвестный тип";
        public static string STR_UNKNOWN_SCHEMA_TYPE = "Неизвестный тип схемы";
        public static string STR_UNKNOWN_OPENRS_MODE = "Неизвестный режим открытия набора записей";
        public static string STR_UNKNOWN_ISOLATION = "Неизвестный режим изоляции транзакции";

        /// <summary>
        /// Thrown by the position checks when the cursor is at BOF, at EOF or at an unknown
        /// position, respectively.
        /// </summary>
        public static string STR_RS_BOF_POS = "Итератор записей в начальной позиции";
        public static string STR_RS_EOF_POS = "Итератор записей в конечной позиции";
        public static string STR_RS_UNKNOWN_POS = "Итератор записей в неизвестной позиции, набор записей может быть закрыт";
        public static string STR_RS_EMPTY = "Нет записей";
        public static string STR_RS_INVALID_FIELD = "Ошибка имени/индекса поля записи";

        /// <summary>
        /// A composite format string with four placeholders, {0} to {3}, that String.Format fills
        /// in order.
        /// </summary>
        public static string STR_SQLEXCEPTION_FMT = "Код ошибки: {0}\nСообщение: {1}\nСтрока: {2}\nПроцедура: {3}";

        public static string STR_ERROR_REPEAT = "Ошибка при выполнении операции.\nПопытаться выполнить операцию еще раз?";
    }
}
