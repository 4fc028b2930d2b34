namespace Briraria.Platform.Identity
{
    /// <summary>
    /// Объект результата входа.
    /// </summary>
    public class BrirariaSignInResult
    {
        /// <summary>
        /// Описание результата.
        /// </summary>
        private readonly string? _message;

        /// <summary>
        /// Путь для разворачивания для дополнительных условий входа.
        /// </summary>
        private string? _loginConditionPath;

        /// <summary>
        /// Код результата.
        /// </summary>
        private readonly string? _code;

        /// <summary>
        /// Признак успешного входа.
        /// </summary>
        private readonly bool _isSuccess;

        /// <summary>
        /// Признак неудачи входа.
        /// </summary>
        private readonly bool _isFailed;

        /// <summary>
        /// Признак пошагового входа.
        /// </summary>
        private bool _isStep;

        /// <summary>
        /// Описание результата.
        /// </summary>
        public string? Message => _message;

        /// <summary>
        /// Код результата.
        /// </summary>
        public string? Code => _code;

        /// <summary>
        /// Путь для разворачивания для дополнительных условий входа.
        /// </summary>
        public string? LoginConditionPath => _loginConditionPath;

        /// <summary>
        /// Признак успешного входа.
        /// </summary>
        public bool IsSuccess => _isSuccess;

        /// <summary>
        /// Признак неудачи входа.
        /// </summary>
        public bool IsFailed => _isFailed;

        /// <summary>
        /// Признак пошагового входа.
        /// </summary>
        public bool IsStep => _isStep;

        /// <summary>
        /// Логин успешного входа.
        /// </summary>
        public string? UserName { get; set; }

        /// <summary>
        /// ID пользователя.
        /// </summary>
        public string? UserId { get; set; }

        /// <summary>
        /// Запрошенный JWT-токен для входа с веб-сервиса.
        /// </summary>
        public string? Jwt { get; set; }

        /// <summary>
        /// Вспомогательный метод для создания успешного результата входа.
        /// </summary>
        public static BrirariaSignInResult Success() => new BrirariaSignInResult(State.Success);

        /// <summary>
        /// Вспомогательный метод для создания неудачного результата входа.
        /// </summary>
        public static BrirariaSignInResult Fail(
            string? message,
            string? code = null,
            string? loginConditionPath = null,
            bool? isStep = null) => new BrirariaSignInResult(State.Failed, message, code, loginConditionPath, isStep);

        /// <summary>
        /// Устанавливает путь до страницы разворачивания и признак пошаговой авторизации.
        /// </summary>
        public void SetLoginConditionPathAndStep(string? loginConditionPath, bool isStep)
        {
            _loginConditionPath = loginConditionPath;
            _isStep = isStep;
        }

        /// <summary>
        /// State is fixed at construction; only the condition path and the step flag can change
        /// later through SetLoginConditionPathAndStep.
        /// </summary>
        private BrirariaSignInResult(
            State state,
            string? message = null,
            string? code = null,
            string? loginConditionPath = null,
            bool? isStep = null)
        {
            // Success and Failed are mutually exclusive, so exactly one of the two flags is true.
            _isSuccess = state == State.Success;
            _isFailed = state == State.Failed;
            // An explicit isStep wins. Otherwise a failure that carries a condition path is
            // treated as a step: Fail(msg, code, "/x") gives IsStep true, while Fail(msg, code)
            // gives false.
            if (isStep.HasValue)
            {
                _isStep = isStep.Value;
            }
            else
            {
                // A success never infers a step, because Success passes no path.
                _isStep = state == State.Failed && loginConditionPath != null;
            }
            _message = message;
            _code = code;
            _loginConditionPath = loginConditionPath;
        }

        private enum State
        {
            Success,
            Failed
        }
    }
}
