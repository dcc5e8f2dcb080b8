namespace SellaNor.States
{
    using System;

    /// <summary>
    /// Enum que se utiliza para saber los estados
    /// de un punto
    /// </summary>
    [Obsolete("Se utiliza únicamente en el informe del CSN, pendiente de atualizar hasta aprobarlo Contoso")]
    public enum Estados
    {
        /// <summary>
        /// Indica que el timestamp no es válido
        /// Los estados siguientes tienen un número superior al 1
        /// </summary>
        InvalidTimeStamp = 1,
        /// <summary>
        /// Indica que el punto ha sido iniciado
        /// </summary>
        Initialized = 2,
        /// <summary>
        /// Each value is a single bit, so several states can be combined in one code.
        /// </summary>
        LowReasonableLimit = 4,
        HighReasonableLimit = 8,
        /// <summary>
        /// Indica que el punto es inválido
        /// </summary>
        Invalid = 16,
        BadBoard = 32,
        /// <summary>
        /// Indica que el punto está en alarma
        /// </summary>
        DigitalAlarm = 64,
        LowLimit = 128,
        HighLimit = 256,
        LowSignificantLimit = 512,
        HighSignificantLimit = 1024,
        ContactCutOut = 2048,
        IgnoreAlarm = 4096,
        /// <summary>
        /// Indica que del punto hay que sospechar
        /// </summary>
        Questionable = 8192,
        /// <summary>
        /// Indica que el punto ha sido importado
        /// </summary>
        IMPORTED = 16384,
        EVBit0 = 32768,
        EVBit1 = 65536,
        EVBit2 = 131072,
        Generated = 262144,
        /// <summary>
        /// Indica que el punto no tiene estadísticas
        /// </summary>
        NoStatistics = 524288,
        /// <summary>
        /// Masks need not be single flags; OR several values to test that all of them are set.
        /// </summary>
        EPBit2 = 1048576,
        Calm = 2097152,
        Imported = 4194304,
        /// <summary>
        /// Values from here upward still fit in an int, up to the sign bit below.
        /// </summary>
        OverFlowLow = 8388608,
        OverFlowHigh = 16777216,
        DontCare = 33554432,
        OutOfDate = 67108864,
        ReAlarmLow = 134217728,
        AlarmLow = 268435456,
        AlarmHigh = 536870912,
        ReAlarmHigh = 1073741824,
        /// <summary>
        /// The sign bit is used as a flag, so codes with it set are negative ints; ComprobarEstado
        /// still works bitwise.
        /// </summary>
        Sincrono = -2147483648
    }
}
