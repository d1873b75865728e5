/*
 * A closed set of console messages: error text, info text or an integer progress value. The
 * private constructor lets only the nested types derive, so a consumer can switch over exactly
 * these three cases.
 */
namespace ManicTime.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
    public class ConsoleEntry
    {
        private ConsoleEntry()
        {
        }
        public class Error : ConsoleEntry
        {
            public Error(string message)
            {
                Message = message;
            }

            public string Message { get; }
        }
        public class Info : ConsoleEntry
        {
            public Info(string message)
            {
                Message = message;
            }

            public string Message { get; }
        }
        public class Progress : ConsoleEntry
        {
            public Progress(int value)
            {
                Value = value;
            }

            public int Value { get; }
        }
    }
}
