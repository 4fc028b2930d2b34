namespace Briraria.Platform.Identity.Localization {
    /// <summary>
    ///   Класс со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс автоматически создан классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Build.Tasks.StronglyTypedResourceBuilder", "15.1.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class CommonErrors {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal CommonErrors() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Briraria.Platform.Identity.Localization.CommonErrors", typeof(CommonErrors).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неверный пользователь или пароль.
        /// </summary>
        public static string WRONG_USER_NAME_PASSWORD {
            get {
                return ResourceManager.GetString("WRONG_USER_NAME_PASSWORD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неверный старый пароль.
        /// </summary>
        public static string WRONG_OLD_PASSWORD {
            get {
                return ResourceManager.GetString("WRONG_OLD_PASSWORD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неверный пользователь.
        /// </summary>
        public static string WRONG_USER_NAME {
            get {
                return ResourceManager.GetString("WRONG_USER_NAME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неверный пользователь или пароль.
        /// </summary>
        public static string LOGIN6 {
            get {
                return ResourceManager.GetString("LOGIN6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Учетная запись отключена..
        /// </summary>
        public static string OS {
            get {
                return ResourceManager.GetString("OS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибнок: учетная запись заблокирована.
        /// </summary>
        public static string USER_LOCKED_OUT {
            get {
                return ResourceManager.GetString("USER_LOCKED_OUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В связанной аутентификации отсутствуют обязательные атрибуты.
        /// </summary>
        public static string MISSING_CLAIM {
            get {
                return ResourceManager.GetString("MISSING_CLAIM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В связанной аутентификации отсутствует код пользователя.
        /// </summary>
        public static string MISSING_SUBJECT_ID {
            get {
                return ResourceManager.GetString("MISSING_SUBJECT_ID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В связанной аутентификации некорректный код пользователя.
        /// </summary>
        public static string INVALID_SUBJECT_ID {
            get {
                return ResourceManager.GetString("INVALID_SUBJECT_ID", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Истек срок действия пароля, необходимо сменить пароль.
        /// </summary>
        public static string PASSWORD_EXPIRED {
            get {
                return ResourceManager.GetString("PASSWORD_EXPIRED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Истек срок действия пароля, необходимо сменить пароль, вход запрещен.
        /// </summary>
        public static string PASSWORD_EXPIRED_NO_ACCESS {
            get {
                return ResourceManager.GetString("PASSWORD_EXPIRED_NO_ACCESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вход запрещен.
        /// </summary>
        public static string NO_ACCESS {
            get {
                return ResourceManager.GetString("NO_ACCESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось создать сессию: {0}.
        /// </summary>
        public static string CREATE_SESSION_FAIL {
            get {
                return ResourceManager.GetString("CREATE_SESSION_FAIL", resourceCulture);
            }
        }

        public static string INVALID_RESULT
        {
            get { return ResourceManager.GetString("INVALID_RESULT", resourceCulture); }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Не указана строка.
        /// </summary>
        public static string PASSWORD_POLICY_NEWPASSWORD_MISSED {
            get {
                return ResourceManager.GetString("PASSWORD_POLICY_NEWPASSWORD_MISSED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Длина пароля должна быть не меньше {0} символов.
        /// </summary>
        public static string PASSWORD_LENGTH_RULE {
            get {
                return ResourceManager.GetString("PASSWORD_LENGTH_RULE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль должен содержать, не менее {0} неалфавитно-цифровых символов..
        /// </summary>
        public static string PASSWORD_NUM_OF_NON_ALPHANUMERIC_RULE {
            get {
                return ResourceManager.GetString("PASSWORD_NUM_OF_NON_ALPHANUMERIC_RULE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль должен содержать символы верхнего и нижнего регистра..
        /// </summary>
        public static string PASSWORD_UPPER_AND_LOWERCASE_RULE {
            get {
                return ResourceManager.GetString("PASSWORD_UPPER_AND_LOWERCASE_RULE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль должен содержать, не менее {0} цифр.
        /// </summary>
        public static string PASSWORD_NUM_OF_DIGITS_RULE {
            get {
                return ResourceManager.GetString("PASSWORD_NUM_OF_DIGITS_RULE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новый пароль не должен содержать такие же {0} символов идущих подряд как старый..
        /// </summary>
        public static string PASSWORD_NUM_OF_UNIQUE_CHARS_RULE {
            get {
                return ResourceManager.GetString("PASSWORD_NUM_OF_UNIQUE_CHARS_RULE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новый пароль не должен повторяться из последних {0} паролей..
        /// </summary>
        public static string PASSWORD_HISTORY_COUNT_RULE {
            get {
                return ResourceManager.GetString("PASSWORD_HISTORY_COUNT_RULE", resourceCulture);
            }
        }

        public static string AUTH_METHOD_LIST_EMPTY
        {
            get { return ResourceManager.GetString("AUTH_METHOD_LIST_EMPTY", resourceCulture); }
        }

        public static string AUTH_METHOD_INVALID
        {
            get { return ResourceManager.GetString("AUTH_METHOD_INVALID", resourceCulture); }
        }

        public static string SystemIdentityCfg_InvalidMaxFailedAccessAttempts
        {
            get { return ResourceManager.GetString("SystemIdentityCfg_InvalidMaxFailedAccessAttempts", resourceCulture); }
        }

        public static string SIGN_ALG_NOT_IMPLEMENTED
        {
            get { return ResourceManager.GetString("SIGN_ALG_NOT_IMPLEMENTED", resourceCulture); }
        }

        /// <summary>
        ///   Коды ошибок: имена ключей ресурсов.
        /// </summary>
        public static class Code
        {
            public const string WrongUserNamePassword = nameof(WRONG_USER_NAME_PASSWORD);
            public const string NoAccess = nameof(NO_ACCESS);
            public const string InvalidResult = nameof(INVALID_RESULT);
            public const string WrongOldPassword = nameof(WRONG_OLD_PASSWORD);
            public const string WrongUserName = nameof(WRONG_USER_NAME);
            public const string LoginFailed6 = nameof(LOGIN6);
            public const string PasswordExpired = nameof(PASSWORD_EXPIRED);
            public const string PasswordExpiredNoAccess = nameof(PASSWORD_EXPIRED_NO_ACCESS);
        }

    }
}
