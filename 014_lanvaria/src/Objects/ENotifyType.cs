using System;

namespace lanvaria.Objects
{
    /// <summary>
    /// Тип информации в сообщении от сервера о состоянии телефонии на серверной машине
    /// </summary>
    [Serializable]
    public enum ENotifyType
    {
        /// <summary>
        /// Values 1 to 4; the enum is marked Serializable, so keep the existing numbers.
        /// </summary>
        ntSystemProblem = 1,
        ntCriticalProblem = 2,
        ntInformation = 3,
        ntCallInformation = 4,
    }
}
