/*
 * Exception type raised by the standard report name builder; it adds no state and only passes a
 * message and an inner exception on to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace torbetra.Common.Mediator
{
    /// <summary>
    /// Класс-исключение для конструктора стандартных имен
    /// выгружаемых в ЦК отчетов
    /// </summary>
    [Serializable]
    public class StandartNameConstructorException : Exception
    {
        public StandartNameConstructorException()
        {
        }

        public StandartNameConstructorException(string message)
            : base(message)
        {
        }

        public StandartNameConstructorException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor for the Serializable pattern, so the exception can be rebuilt
        /// from serialized data.
        /// </summary>
        protected StandartNameConstructorException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
