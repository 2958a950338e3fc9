using System;
using System.Text;
using System.IO;
using System.Runtime.CompilerServices;

namespace OtrLib.Common
{
    // * Класс логирования
    public class Logger{
        // * Количество отступов для записи в лог
        private int indentCount = 0;

        // * Полное имя файла лога
        private string fileNameLog;
        public string FileNameLog {
            get { return fileNameLog; }
            set { fileNameLog = value; }
        }
        
        // * Полное имя файла, хранящего трассировку выполнения
        private string fileNameTrace;
        public string GetFileNameTrace() {
            return fileNameTrace;
        }
        private void SetFileNameTrace(string newname) {
            fileNameTrace = newname;
        }

        public int IndentCount {
            get { return indentCount; }
            set { indentCount = value; }
        }

        // * нужен ли перенос на новую строку
        private bool writeOnNewLine = true;
        public bool WriteOnNewLine {
            get { return writeOnNewLine; }
            set { writeOnNewLine = value; }
        }

        // * Запись исключения в лог
        public void Exception(Exception ex){
            AppendMessage(ex.ToString());
        }
        // * Очистка журнала
        public void Clear() {
            // Opening with append set to false truncates the log to zero length, and the writer is
            // closed again at once.
            using (new StreamWriter(fileNameLog, false, Encoding.GetEncoding("windows-1251")))
            { }
        }

        // * регистрация фатальной ошибки в журнале
        // - ex: ошибка
        public void CreateExceptionTraceFile(Exception ex)
        {
            // Everything, including the write, is inside this try, so the method never throws.
            try {
                string fex = string.Format("Ошибка: {0}", ex);
                if (fileNameLog != null)
                {
                    // The trace path is the log path without its extension plus "Trace", e.g.
                    // "C:\logs\app.log" becomes "C:\logs\appTrace". Each call overwrites that
                    // file.
                    SetFileNameTrace(Path.ChangeExtension(fileNameLog, null) + "Trace");

                    using (StreamWriter sw = new StreamWriter(Path.ChangeExtension(fileNameLog, null) + "Trace", false, Encoding.GetEncoding("windows-1251")))
                    {   // - запись данных
                        string now = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
                        sw.WriteLine("Дата возникновения ошибки {0}\n{1}", now, fex);
                    }	// - запись данных
                }
            }catch{}
        }

        // * Вывод сообщений в файл
        // - format: формат вывода; par: параметры вывода
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AppendMessage(string format, params string[] par)
        {
            string prefix = "";
            // One space per indent level, e.g. 4 gives four spaces. Zero or a negative count gives
            // no prefix.
            for (int i = 0; i < indentCount; i++)
                prefix += " ";

            string result = "";
            try
            {   // - форматируем сообщение
                // A null par array leaves format untouched, so braces in it are not treated as
                // placeholders. Exception() passes an empty array instead, so a message containing
                // braces makes Format throw and the catch below writes the raw text.
                result = par == null ? format : string.Format(format, par);
            }
            catch // - если не получается - выводим строку целиком
            {
                try { if (format != null) result = format; }
                catch{}
            }   // - форматируем сообщение

            result = prefix + result;

            try
            {   // - запись сообщения в файл
                if (fileNameLog != null)
                {
                    // The file is opened and closed for every message.
                    using (StreamWriter sw = new StreamWriter(fileNameLog, true, Encoding.GetEncoding("windows-1251")))
                    {   
                        // The line break goes before the message, so the file never ends with one.
                        // With WriteOnNewLine off, the message continues the current line.
                        if (writeOnNewLine) result = "\r\n" + result;
                        sw.Write(result);
                    }
                }
            }
            catch{} // - запись сообщения в лог
        }
    }
}
