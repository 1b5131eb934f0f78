using Lanvaria.AntiRobot.Core;

namespace Lanvaria.AntiRobot.Core
{
    /// <summary>
    /// Состояние регистрации в Gateway
    /// </summary>
    public enum EGatewayRegState
    {
        /// <summary>Состояние бездействия</summary>
        IDLE = 0,
        /// <summary>Ошибка регистрации в GW</summary>
        SERVICE_ERROR,
        /// <summary>Ошибка авторизации (неверный ip или username/password</summary>
        AUTORIZATION_FAILED,
        /// <summary>Регистрация в GW без ошибок</summary>
        REGISTERED,
    }
}
