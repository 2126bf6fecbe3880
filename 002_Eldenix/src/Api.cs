/*
 * Wraps calls to a remote HTTP API. Public r-methods build an ApiRequest stamped with the current
 * session counter and hand it to send. send POSTs it on a background thread, retries against
 * rotating server addresses and parses the XML reply. The reply's api element supplies a status
 * code, and the command name picks a handler from map; each handler reads its elements and raises
 * one or more delegate-backed events, or reports an ERR_ code through dispatchError. Replies to
 * requests made before the session counter was raised are discarded, and requests that run out of
 * attempts are queued in undoneList for a one-minute timer to resend.
 */
#region Using

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using System.Xml;
using Eldenix.Connection;
using Eldenix.Logs;
using Eldenix.Models;
using Eldenix.Utils;

#endregion

namespace Eldenix {
    /// <summary>
    /// Api.
    /// </summary>
    public class Api {
        #region Constants

        /// <summary>
        /// Максимальное количество запросов
        /// </summary>
        private const int MAX_ATTEMPT_COUNT = 3;

        /// <summary>
        /// Задержка перед началом новой попытки
        /// </summary>
        private const int NEW_ATTEMPT_DELAY = 2000;

        /// <summary>
        /// Интервал срабатывания таймера
        /// </summary>
        private const int TIMER_INTERVAL = 60000;

        /// <summary>
        /// Таймаут запроса.
        /// </summary>
        private const int REQUEST_TIMEOUT = 8000;

        /// <summary>
        /// Index into SERVERS of the address used exclusively while the VPN is connected; the
        /// rotation in changeServer skips it while disconnected.
        /// </summary>
        private const int VPN_SERRVER_INDEX = 0;

        /// <summary>
        /// Value of the api element's code attribute that handlers treat as success; respChatState
        /// and respHour turn a match into true and anything else into false.
        /// </summary>
        public const string CMD_SUCCESS = "OK";

        public const string ENABLE = "1";

        /// <summary>
        /// ERR_CONNECTION_FAILED
        /// </summary>
        public const int ERR_CONNECTION_FAILED = 1;

        /// <summary>
        /// ERR_UNAUTH
        /// </summary>
        public const int ERR_UNAUTH = 2;

        /// <summary>
        /// ERR_BAD_RESPONSE
        /// </summary>
        public const int ERR_BAD_RESPONSE = 3;

        /// <summary>
        /// ERR_USERNAME_USED
        /// </summary>
        public const int ERR_USERNAME_USED = 10;

        /// <summary>
        /// Raised for WRONGUSERNAME from both the checklogin and the register replies, so the two
        /// handlers report the same code.
        /// </summary>
        public const int ERR_USERNAME_INCORRECT = 20;

        /// <summary>
        /// ERR_REG_CODE
        /// </summary>
        public const int ERR_REG_CODE = 11;

        /// <summary>
        /// ERR_REG_SESSION
        /// </summary>
        public const int ERR_REG_SESSION = 12;

        /// <summary>
        /// ERR_REG_USER_EXIST
        /// </summary>
        public const int ERR_REG_USER_EXIST = 13;

        /// <summary>
        /// ERR_CP_WRONG_OLD_PASS
        /// </summary>
        public const int ERR_CP_WRONG_OLD_PASS = 14;

        /// <summary>
        /// ERR_WANT_MORE
        /// </summary>
        public const int ERR_WANT_MORE = 15;

        /// <summary>
        /// ERR_NOT_SUP_MAIL
        /// </summary>
        public const int ERR_NOT_SUP_MAIL = 16;

        /// <summary>
        /// ERR_WRONG_COUPON
        /// </summary>
        public const int ERR_WRONG_COUPON = 17;

        /// <summary>
        /// ERR_COUPON_ALREADY_ACTIVASTED
        /// </summary>
        public const int ERR_COUPON_ALREADY_ACTIVASTED = 18;

        /// <summary>
        /// ERR_COUPON_ACTIVATION_DENIED
        /// </summary>
        public const int ERR_COUPON_ACTIVATION_DENIED = 19;

        /// <summary>
        /// Функционал не реализован
        /// </summary>
        public const int ERR_NOT_IMPLEMENTED = 100500;

        #endregion

        #region Fields

        /// <summary>
        /// Случайные адреса
        /// </summary>
        private readonly string[] SERVERS = new[] {
                                                      "aHR0cDovLzE3Mi4xNi4wLjA=",
                                                      "aHR0cHM6Ly9oaWRlbWFuLm5ldA==",
                                                      "aHR0cDovL2hpZGVtYW4ubmV0"
                                                  };

        /// <summary>
        /// Адрес сервера.
        /// </summary>
        private Uri server;

        /// <summary>
        /// Текущая сессия.
        /// </summary>
        private int session = 0;

        /// <summary>
        /// Текущий адрес
        /// </summary>
        private int iServer = -1;

        /// <summary>
        /// Словарик.
        /// </summary>
        private readonly Dictionary<String, dApiAnswer> map;

        /// <summary>
        /// Невыполненные запросы
        /// </summary>
        private List<ApiRequest> undoneList;

        /// <summary>
        /// Таймер повтора невыполненных запросов
        /// </summary>
        private DispatcherTimer tUndone;

        /// <summary>
        /// Состояние подключения к VPN-серверу
        /// </summary>
        private bool isConnected = false;

        /// <summary>
        /// dError
        /// </summary>
        private dInt onError;

        /// <summary>
        /// dAddsub
        /// </summary>
        private dVoid onAddsub;

        /// <summary>
        /// dAuthorize
        /// </summary>
        private dVoid onAuthorize;

        /// <summary>
        /// dAuthdata
        /// </summary>
        private dAuthdata onAuthdata;

        /// <summary>
        /// dCaptcha
        /// </summary>
        private dCaptcha onCaptcha;

        /// <summary>
        /// dCert
        /// </summary>
        private dCert onCert;

        /// <summary>
        /// dChangePass
        /// </summary>
        private dVoid onChangePass;

        /// <summary>
        /// dChatState
        /// </summary>
        private dBool onChatState;

        /// <summary>
        /// dChatMsg
        /// </summary>
        private dChatMsg onChatMsg;

        /// <summary>
        /// dCheckUsername
        /// </summary>
        private dVoid onCheckUsername;

        /// <summary>
        /// dConfigs
        /// </summary>
        private dConfigs onConfigs;

        /// <summary>
        /// dCoupon
        /// </summary>
        private dCoupon onCoupon;

        /// <summary>
        /// dHour
        /// </summary>
        private dBool onHour;

        /// <summary>
        /// dDeposit
        /// </summary>
        private dString onDeposit;

        /// <summary>
        /// dDurations
        /// </summary>
        private dDurations onDurations;

        /// <summary>
        /// dInstructions
        /// </summary>
        private dInstructions onInstructions;

        /// <summary>
        /// dIp
        /// </summary>
        private dIp onIp;

        /// <summary>
        /// dLimits
        /// </summary>
        private dLimits onLimits;

        /// <summary>
        /// dNeedAuth
        /// </summary>
        private dVoid onNeedAuth;

        /// <summary>
        /// dPaysys
        /// </summary>
        private dPaysys onPaysys;

        /// <summary>
        /// dPayvars
        /// </summary>
        private dPayvars onPayvars;

        /// <summary>
        /// dRegister
        /// </summary>
        private dVoid onRegister;

        /// <summary>
        /// dServersload
        /// </summary>
        private dServersload onServersload;

        /// <summary>
        /// dSms
        /// </summary>
        private dSms onSms;

        /// <summary>
        /// dSubscribes
        /// </summary>
        private dSubscribes onSubscribes;

        /// <summary>
        /// dVersion
        /// </summary>
        private dInt onVersion;

        #endregion

        #region Events

        /// <summary>
        /// Выбрасывается когда один из запросов не выполняется после указанного количества попыток
        /// </summary>
        public event dInt eError {
            // Each event keeps its handlers in a private delegate field through Delegate.Combine
            // and Delegate.Remove, so the field can be passed as a value to Invoker.Invoke; the
            // field is null while no handler is attached.
            add { onError = (dInt)Delegate.Combine(onError, value); }
            remove { onError = (dInt)Delegate.Remove(onError, value); }
        }

        /// <summary>
        /// Пополение подписки.
        /// </summary>
        public event dVoid eAddsub {
            add { onAddsub = (dVoid)Delegate.Combine(onAddsub, value); }
            remove { onAddsub = (dVoid)Delegate.Remove(onAddsub, value); }
        }

        /// <summary>
        /// Авторизация
        /// </summary>
        public event dVoid eAuthorize {
            add { onAuthorize = (dVoid)Delegate.Combine(onAuthorize, value); }
            remove { onAuthorize = (dVoid)Delegate.Remove(onAuthorize, value); }
        }

        /// <summary>
        /// Авторизация по данным сервера
        /// </summary>
        public event dAuthdata eAuthdata {
            add { onAuthdata = (dAuthdata)Delegate.Combine(onAuthdata, value); }
            remove { onAuthdata = (dAuthdata)Delegate.Remove(onAuthdata, value); }
        }

        /// <summary>
        /// Запрос кода подтверждения с данными
        /// </summary>
        public event dCaptcha eCaptcha {
            add { onCaptcha = (dCaptcha)Delegate.Combine(onCaptcha, value); }
            remove { onCaptcha = (dCaptcha)Delegate.Remove(onCaptcha, value); }
        }

        /// <summary>
        /// Сертификат
        /// </summary>
        public event dCert eCert {
            add { onCert = (dCert)Delegate.Combine(onCert, value); }
            remove { onCert = (dCert)Delegate.Remove(onCert, value); }
        }

        /// <summary>
        /// Смена пароля доступа к аккаунту
        /// </summary>
        public event dVoid eChangePass {
            add { onChangePass = (dVoid)Delegate.Combine(onChangePass, value); }
            remove { onChangePass = (dVoid)Delegate.Remove(onChangePass, value); }
        }

        /// <summary>
        /// Доступность службы технической поддержки
        /// </summary>
        public event dBool eChatState {
            add { onChatState = (dBool)Delegate.Combine(onChatState, value); }
            remove { onChatState = (dBool)Delegate.Remove(onChatState, value); }
        }

        /// <summary>
        /// Новое сообщение в чате технической поддержки
        /// </summary>
        public event dChatMsg eChatMsg {
            add { onChatMsg = (dChatMsg)Delegate.Combine(onChatMsg, value); }
            remove { onChatMsg = (dChatMsg)Delegate.Remove(onChatMsg, value); }
        }

        /// <summary>
        /// Проверяет существование введенного пользователем имени аккаунта
        /// </summary>
        public event dVoid eCheckUsername {
            add { onCheckUsername = (dVoid)Delegate.Combine(onCheckUsername, value); }
            remove { onCheckUsername = (dVoid)Delegate.Remove(onCheckUsername, value); }
        }

        /// <summary>
        /// Конфигурация
        /// </summary>
        public event dConfigs eConfigs {
            add { onConfigs = (dConfigs)Delegate.Combine(onConfigs, value); }
            remove { onConfigs = (dConfigs)Delegate.Remove(onConfigs, value); }
        }

        /// <summary>
        /// Купоны
        /// </summary>
        public event dCoupon eCoupon {
            add { onCoupon = (dCoupon)Delegate.Combine(onCoupon, value); }
            remove { onCoupon = (dCoupon)Delegate.Remove(onCoupon, value); }
        }

        /// <summary>
        /// Поддержка почасовой тарификации
        /// </summary>
        public event dBool eHour {
            add { onHour = (dBool)Delegate.Combine(onHour, value); }
            remove { onHour = (dBool)Delegate.Remove(onHour, value); }
        }

        /// <summary>
        /// Баланс аккаунта
        /// </summary>
        public event dString eDeposit {
            add { onDeposit = (dString)Delegate.Combine(onDeposit, value); }
            remove { onDeposit = (dString)Delegate.Remove(onDeposit, value); }
        }

        /// <summary>
        /// Сроки доступа к VPN
        /// </summary>
        public event dDurations eDurations {
            add { onDurations = (dDurations)Delegate.Combine(onDurations, value); }
            remove { onDurations = (dDurations)Delegate.Remove(onDurations, value); }
        }

        /// <summary>
        /// Инструкции для работы с VPN
        /// </summary>
        public event dInstructions eInstructions {
            add { onInstructions = (dInstructions)Delegate.Combine(onInstructions, value); }
            remove { onInstructions = (dInstructions)Delegate.Remove(onInstructions, value); }
        }

        /// <summary>
        /// IP и локация пользователя
        /// </summary>
        public event dIp eIp {
            add { onIp = (dIp)Delegate.Combine(onIp, value); }
            remove { onIp = (dIp)Delegate.Remove(onIp, value); }
        }

        /// <summary>
        /// Ограничения доступа к VPN
        /// </summary>
        public event dLimits eLimits {
            add { onLimits = (dLimits)Delegate.Combine(onLimits, value); }
            remove { onLimits = (dLimits)Delegate.Remove(onLimits, value); }
        }

        /// <summary>
        /// Нужна авторизация
        /// </summary>
        public event dVoid eNeedAuth {
            add { onNeedAuth = (dVoid)Delegate.Combine(onNeedAuth, value); }
            remove { onNeedAuth = (dVoid)Delegate.Remove(onNeedAuth, value); }
        }

        /// <summary>
        /// Платежные системы
        /// </summary>
        public event dPaysys ePaysys {
            add { onPaysys = (dPaysys)Delegate.Combine(onPaysys, value); }
            remove { onPaysys = (dPaysys)Delegate.Remove(onPaysys, value); }
        }

        /// <summary>
        /// Переменные платежных систем
        /// </summary>
        public event dPayvars ePayvars {
            add { onPayvars = (dPayvars)Delegate.Combine(onPayvars, value); }
            remove { onPayvars = (dPayvars)Delegate.Remove(onPayvars, value); }
        }

        /// <summary>
        /// Регистрация
        /// </summary>
        public event dVoid eRegister {
            add { onRegister = (dVoid)Delegate.Combine(onRegister, value); }
            remove { onRegister = (dVoid)Delegate.Remove(onRegister, value); }
        }

        /// <summary>
        /// Загрузка серверов
        /// </summary>
        public event dServersload eServersload {
            add { onServersload = (dServersload)Delegate.Combine(onServersload, value); }
            remove { onServersload = (dServersload)Delegate.Remove(onServersload, value); }
        }

        /// <summary>
        /// SMS
        /// </summary>
        public event dSms eSms {
            add { onSms = (dSms)Delegate.Combine(onSms, value); }
            remove { onSms = (dSms)Delegate.Remove(onSms, value); }
        }

        /// <summary>
        /// Доступность стран
        /// </summary>
        public event dSubscribes eSubscribes {
            add { onSubscribes = (dSubscribes)Delegate.Combine(onSubscribes, value); }
            remove { onSubscribes = (dSubscribes)Delegate.Remove(onSubscribes, value); }
        }

        /// <summary>
        /// Версия надстройки
        /// </summary>
        public event dInt eVersion {
            add { onVersion = (dInt)Delegate.Combine(onVersion, value); }
            remove { onVersion = (dInt)Delegate.Remove(onVersion, value); }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Создает экземпляр Api, используется для обмена с сервером
        /// </summary>
        public Api() {
            // Turns off the Expect: 100-continue handshake for HttpWebRequest, so each POST in
            // send goes out with its body at once instead of first waiting for the server's
            // interim reply.
            ServicePointManager.Expect100Continue = false;
            // Picks the first address before any request exists; isConnected is still false here,
            // so rotation runs: iServer goes from -1 to 0, 0 is the VPN index and is skipped, and
            // it settles on 1.
            changeServer();

            // Keys are the command names given to ApiRequest; send routes a parsed reply with
            // map[_request.cmd], so a new r-method needs a matching entry here or the indexer
            // throws KeyNotFoundException on the request thread.
            map = new Dictionary<String, dApiAnswer>
                      {
                          { "activate-coupon", respActivateCoupon },
                          { "add_subscribe", respAddsub },
                          { "auth", respAuth },
                          { "captcha", respCaptcha },
                          { "changepass", respChangePass },
                          { "support-status", respChatState },
                          { "chatread", respChatRead },
                          { "chatwrite", respChatWrite },
                          { "checklogin", respCheckUsername },
                          { "get_deposit", respDeposit },
                          { "get_longs", respDuration },
                          { "get_hour", respHour },
                          { "instructions", respInstructions },
                          { "ip", respIp },
                          { "get_limits", respLimits },
                          { "pay-methods", respPaysys },
                          { "register", respRegister },
                          { "serversload", respServersload },
                          { "get-sms-gateways", respSms },
                          { "subscribes", respSubscribes },
                          { "get_auth_data", respAuthdata },
                          { "version", respVersion }
                      };

            // Holds requests that used up their attempts in send; send's background threads and
            // the timer both touch it, so each access locks on the list itself.
            undoneList = new List<ApiRequest>();
            // DispatcherTimer ticks on the dispatcher of the thread that created it, every
            // TIMER_INTERVAL (60 000 ms), to resend queued requests.
            tUndone = new DispatcherTimer {
                Interval = TimeSpan.FromMilliseconds(TIMER_INTERVAL)
            };
            tUndone.Tick += tUndone_Tick;
            tUndone.Start();

            // Internet loss raises the session counter, and VPN state changes switch the address
            // that send uses on its next attempt.
            App.eInternet += App_eInternet;
            Connector.eState += connector_eState;
        }

        /// <summary>
        /// Обработчик события изменения состояния подключения
        /// </summary>
        /// <param name="_state">Состояние подключения</param>
        private void connector_eState(State _state) {
            // Only disconnected and connected are handled; any other State leaves both isConnected
            // and the address unchanged.
            switch (_state) {
                case State.disconnected:
                    // isConnected has to be set before changeServer runs, because changeServer
                    // reads it to choose between pinning SERVERS[VPN_SERRVER_INDEX] and rotating
                    // to the next other address.
                    isConnected = false;
                    changeServer();
                    break;
                case State.connected:
                    isConnected = true;
                    changeServer();
                    break;
            }
        }

        /// <summary>
        /// Событие запускается с указанным интервалом времени
        /// </summary>
        /// <param name="sender">Отправсвитель</param>
        /// <param name="e">Параметры</param>
        private void tUndone_Tick(object sender, EventArgs e) {
            // The lock keeps send threads from adding to the list while it is iterated and
            // cleared; send only starts a thread, so the lock is not held during network work.
            lock (undoneList) {
                if (undoneList.Count == 0) return;
                foreach (ApiRequest model in undoneList) {
                    // Resetting the count gives each queued request a fresh set of
                    // MAX_ATTEMPT_COUNT attempts; without it attemptNumber would already be at 3,
                    // the next try would raise it to 4, and a single failure would queue it again.
                    model.attemptNumber = 0;
                    send(model);
                }
                // Cleared after the loop, since removing inside foreach would invalidate the
                // enumerator; a request that fails again is re-added by its own send thread, which
                // has to wait for this lock first.
                undoneList.Clear();
            }
        }

        #endregion

        #region Event processing

        /// <summary>
        /// Обработчик события доступа к интернет
        /// </summary>
        private void App_eInternet() {
            // Runs on each change of internet availability; only a loss raises session, so replies
            // to anything sent before the loss are dropped in send even if they arrive later.
            if (!App.gotInternet) {
                session++;
            }
        }

        #endregion

        #region Send requests

        /// <summary>
        /// Активация купона.
        /// </summary>
        /// <param name="_code">Код купона</param>
        public void rActivateCoupon(string _code) {
            // Each r-method stamps the request with the session value current at call time; send
            // compares that stamp with the live counter once a reply or an error arrives.
            send(new ApiRequest("activate-coupon", session, "coupon", _code));
        }

        /// <summary>
        /// Пополнение подписки срока доступа к VPN
        /// </summary>
        /// <param name="_long">Продолжительность подписки на доступ к VPN</param>
        public void rAddsub(string _long) {
            send(new ApiRequest("add_subscribe", session, "long", _long));
        }

        /// <summary>
        /// Авторизация на сервере
        /// </summary>
        public void rAuth() {
            send(new ApiRequest("auth", session));
        }

        /// <summary>
        /// Получает данные авторизации с сервера
        /// </summary>
        public void rAuthdata() {
            // partner stays empty when the install folder has no .txt file, and the request is
            // still sent with the empty value.
            string partner = "";
            var files = Directory.GetFiles(Paths.Install, "*.txt");
            if (files != null && files.Length > 0) {
                // With several .txt files, the name taken is whichever one GetFiles returns first;
                // only the file name without its extension is sent, not the file contents.
                partner = Path.GetFileNameWithoutExtension(files[0]);
            }
            send(new ApiRequest("get_auth_data", session, "partner", partner));
        }

        /// <summary>
        /// Получает код подтверждения
        /// </summary>
        public void rCaptcha() {
            send(new ApiRequest("captcha", session));
        }

        /// <summary>
        /// Изменяет пароль доступа к аккаунту
        /// </summary>
        /// <param name="_newpass">Новый пароль</param>
        public void rChangePass(string _newpass) {
            // The new password passes through the toBase64 extension before it is placed in the
            // request.
            send(new ApiRequest("changepass", session, "newpass", _newpass.toBase64()));
        }

        /// <summary>
        /// Запрос на получения статуса available/unavailable чата техподдержки
        /// </summary>
        public void rChatState() {
            send(new ApiRequest("support-status", session));
        }

        /// <summary>
        /// Чтение сообщений из чата техподдержки
        /// </summary>
        public void rChatRead() {
            send(new ApiRequest("chatread", session));
        }

        /// <summary>
        /// Отправляет сообщение в чат техподдержки
        /// </summary>
        /// <param name="_msg">Текст сообщения.</param>
        public void rChatWrite(string _msg) {
            // Chat text, like the passwords in rChangePass and rRegister, passes through toBase64;
            // incoming messages in respChatRead are decoded with fromBase64.
            send(new ApiRequest("chatwrite", session, "msg", _msg.toBase64()));
        }

        /// <summary>
        /// Проверяет существование введенного пользователем имени аккаунта
        /// </summary>
        /// <param name="_username"></param>
        public void rCheckUsername(string _username) {
            // The username is sent as given; respCheckUsername reports success by raising
            // eCheckUsername and failures as ERR_USERNAME_USED or ERR_USERNAME_INCORRECT.
            send(new ApiRequest("checklogin", session, "login", _username));
        }

        /// <summary>
        /// Возвращает баланс аккаунта
        /// </summary>
        public void rDeposit() {
            send(new ApiRequest("get_deposit", session));
        }

        /// <summary>
        /// Возврашает сроки доступа к VPN
        /// </summary>
        public void rDurations() {
            send(new ApiRequest("get_longs", session));
        }

        /// <summary>
        /// Возвращает поддержку почасовой тарификации
        /// </summary>
        public void rHour() {
            send(new ApiRequest("get_hour", session));
        }

        /// <summary>
        /// Возвращает инструкции для работы с VPN
        /// </summary>
        public void rInstructions() {
            send(new ApiRequest("instructions", session));
        }

        /// <summary>
        /// Возвращает IP пользователя и его локацию
        /// </summary>
        public void rIp() {
            send(new ApiRequest("ip", session));
        }

        /// <summary>
        /// Возвращает ограничения доступа к VPN
        /// </summary>
        public void rLimits() {
            send(new ApiRequest("get_limits", session));
        }

        /// <summary>
        /// Возвращает платежные системы
        /// </summary>
        public void rPaysys() {
            send(new ApiRequest("pay-methods", session));
        }

        /// <summary>
        /// Регистрация
        /// </summary>
        /// <param name="_username">Имя аккаунта</param>
        /// <param name="_pass">Пароль доступа</param>
        /// <param name="_code">Код подтверждения</param>
        /// <param name="_session">Идентификатор сессии</param>
        public void rRegister(string _username, string _pass, string _code, string _session) {
            // Two different sessions travel here: the int session counter stamps the request for
            // the stale-reply check, while the string _session is sent to the server as an
            // ordinary form value alongside the code.
            send(new ApiRequest("register", session, 
                "new_username", _username, "pass", _pass.toBase64(), "code", _code, "session", _session));
        }

        /// <summary>
        /// Возвращает табличку с нагрузкой серверов
        /// </summary>
        public void rServersload() {
            send(new ApiRequest("serversload", session));
        }

        /// <summary>
        /// Возвращает sms-гейты
        /// </summary>
        public void rSms() {
            send(new ApiRequest("get-sms-gateways", session));
        }

        /// <summary>
        /// Возвращает страны, доступные для подключения при наличии подписки
        /// </summary>
        public void rSubscribes() {
            send(new ApiRequest("subscribes", session));
        }

        /// <summary>
        /// Возвращает версию
        /// </summary>
        public void rVersion() {
            send(new ApiRequest("version", session));
        }

        /// <summary>
        /// Открывает новую сессию
        /// </summary>
        public void openNewSession() {
            // Raising the counter makes send discard any reply or failure for requests already in
            // flight, because their stamped session no longer matches.
            session++;
        }

        #endregion

        #region Send help function

        /// <summary>
        /// send
        /// </summary>
        /// <param name="_request"></param>
        private void send(ApiRequest _request) {
            // Without internet the request is dropped at once: no thread, no retry, no queueing
            // and no eError.
            if (!App.gotInternet) {
                return;
            }

            // Everything below runs on a background thread; the caller returns as soon as the
            // thread starts, and results arrive only through the events.
            ThreadStart threadStart = delegate {
                string s = null;
                // Each pass is one attempt. Success reaches the break after finally, a retryable
                // failure continues, and a stale session or exhausted attempts return out of the
                // delegate.
                while(true) {
                    Log.sreq("Rpc.send", "Cmd : " + _request.cmd + ", Attempt : " + _request.attemptNumber);
                    // The counter goes up before the request is made, so it counts attempts
                    // already started. From 0 the tries run with 1, 2 and 3, and the third failure
                    // reaches the queue because 3 < MAX_ATTEMPT_COUNT is false.
                    _request.attemptNumber++;

                    s = null;
                    Stream st = null;
                    WebResponse wr = null;
                    StreamReader io = null;
                    try {
                        // server is read fresh on each attempt, so a changeServer call from an
                        // earlier failure or a VPN state change takes effect on the next try.
                        HttpWebRequest hwr = (HttpWebRequest)WebRequest.Create(server);
                        // With keep-alive off each attempt opens its own connection rather than
                        // reusing one made before an address or route change.
                        hwr.KeepAlive = false;
                        hwr.Method = "POST";
                        hwr.Timeout = REQUEST_TIMEOUT;
                        // The boundary comes from the request object and has to match the
                        // separators inside _request.data, or the server cannot split the
                        // multipart form fields.
                        hwr.ContentType = "multipart/form-data; boundary=--" + _request.bound;
                        hwr.UserAgent = "Eldenix GUI " + App.VerCode;
                        // ContentLength is set from the UTF-8 byte count, not the string length,
                        // so non-ASCII text in fields is measured correctly.
                        byte[] bytes = Encoding.UTF8.GetBytes(_request.data);
                        hwr.ContentLength = bytes.Length;
                        st = hwr.GetRequestStream();
                        st.Write(bytes, 0, bytes.Length);
                        // Closing the request stream finishes the upload before GetResponse; the
                        // whole response body is then read into s.
                        st.Close();
                        wr = hwr.GetResponse();
                        st = wr.GetResponseStream();
                        io = new StreamReader(st);
                        s = io.ReadToEnd();
                        io.Close();
                        st.Close();
                        wr.Close();

                        // A reply to a request from an older session is thrown away without
                        // logging or events, so handlers are not given results from before the
                        // reset.
                        if (_request.session != session) {
                            return;
                        }
                        Log.sresp("Rpc.send", "Cmd : " + _request.cmd + ", Attempt : " + _request.attemptNumber + " Response length : " + s.Length);
                    } catch (Exception e) {
                        // Stale requests also end quietly on failure: they are neither retried,
                        // queued nor reported.
                        if (_request.session != session) {
                            return;
                        }
                        Log.e("Rpc.send", "Exception. Cmd : " + _request.cmd + ", Attempt : " + _request.attemptNumber , e);
                        // The address is switched before the retry, so with the VPN disconnected
                        // successive attempts alternate between SERVERS[1] and SERVERS[2]; while
                        // connected they stay on SERVERS[0].
                        changeServer();

                        // Retries wait NEW_ATTEMPT_DELAY on this background thread, so one request
                        // can spend roughly 3 × 8000 + 2 × 2000 = 28 000 ms in request timeouts
                        // and waiting before it is queued.
                        if (_request.attemptNumber < MAX_ATTEMPT_COUNT) {
                            Thread.Sleep(NEW_ATTEMPT_DELAY);
                            continue;
                        }
                        // Only requests that exhausted their attempts are queued; the timer
                        // resends them on its next tick.
                        lock (undoneList) {
                            undoneList.Add(_request);
                        }
                        // eError gets ERR_CONNECTION_FAILED once per exhausted request, not once
                        // per failed attempt.
                        dispatchError(ERR_CONNECTION_FAILED);
                        Log.e("Rpc.send", "Attempt is over. Cmd : " + _request.cmd + ", Attempt : " + _request.attemptNumber , e);
                        return;
                    } finally {
                        // Cleanup runs on every path out of the try, including the early returns
                        // for stale sessions.
                        if (io != null) {
                            io.Dispose();
                        }
                        if (st != null) {
                            st.Close();
                        }
                        if (wr != null) {
                            wr.Close();
                        }
                    }
                    // Reached only when the try finished without exception and the session still
                    // matches; s then holds the whole response body.
                    break;
                }

                XmlDocument doc = null;
                // An empty body counts as a bad response, not a connection failure, so it is
                // neither retried nor queued.
                if(String.IsNullOrEmpty(s)) {
                    Log.e("Rpc.send", "Answer is empty! Cmd : " + _request.cmd + ", Attempt : " + _request.attemptNumber, null);
                    dispatchError(ERR_BAD_RESPONSE);
                    return;
                }

                // Malformed XML is also reported as ERR_BAD_RESPONSE and ends the request without
                // a retry.
                try {
                    doc = new XmlDocument();
                    doc.LoadXml(s);
                } catch {
                    Log.e("Rpc.send", "Wrong Xml structure! Cmd : " + _request.cmd + ", Attempt : " + _request.attemptNumber, null);
                    dispatchError(ERR_BAD_RESPONSE);
                    return;
                }

                if (doc == null) return;

                // The status comes from the code attribute of the first api element in the
                // document; handlers receive it as _cmdState and decide what it means.
                XmlElement elem = (XmlElement)doc.GetElementsByTagName("api")[0];
                string cmdState = elem.GetAttribute("code");

                // UNAUTH is handled here for every command, so handlers need no case for it and
                // eError gets ERR_UNAUTH instead.
                if (cmdState == "UNAUTH") {
                    dispatchError(ERR_UNAUTH);
                    return;
                }

                // The handler is chosen by the request's command name, not by anything in the
                // reply.
                dApiAnswer cmdAnswer = map[_request.cmd];
                // The handler is passed to Invoker.Invoke together with the parsed document and
                // the status, rather than being called directly.
                Invoker.Invoke(cmdAnswer, doc, cmdState);
            };

            Thread thread = new Thread(threadStart);
            // A background thread does not keep the process alive, so pending requests end when
            // the application exits.
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// changeServer
        /// </summary>
        private void changeServer() {
            string serv = "";

            // Only isConnected decides the address. While connected, iServer is left untouched, so
            // rotation resumes from where it stopped once the VPN drops.
            if (isConnected) {
                // Если установлено подключение, то выбираем только один сервер.
                serv = SERVERS[VPN_SERRVER_INDEX].fromBase64();
            } else {
                // Если самостоятельно, то выбираем следующий из списка.
                do {
                    // Prefix increment and then modulo keep iServer in 0..Length-1: from 2, ++
                    // gives 3 and 3 % 3 = 0, which is the VPN index, so the loop runs again and
                    // lands on 1. With three entries the rotation cycles 1, 2, 1, 2.
                    iServer = ++iServer % SERVERS.Length;
                } while (iServer == VPN_SERRVER_INDEX);

                serv = SERVERS[iServer].fromBase64();
            }

            // The same /api/call/ path is appended to whichever base address was chosen, by plain
            // string concatenation.
            server = new Uri(serv + "/api/call/");
        }

        /// <summary>
        /// Выбрасываем ошибку
        /// </summary>
        /// <param name="_errCode"></param>
        private void dispatchError(int _errCode) {
            // All failures arrive at eError as ERR_ integers: transport failures from send as well
            // as server status codes mapped by the handlers.
            Invoker.Invoke(onError, _errCode);
        }

        #endregion

        #region Dispatch events

        /// <summary>
        /// respActivateCoupon
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respActivateCoupon(XmlDocument _doc, string _cmdState) {
            // Only OK produces coupons; the three named failure codes map to ERR_ values, and any
            // other status is ignored with no event.
            switch (_cmdState) {
                case CMD_SUCCESS: {
                    List<Coupon> list = new List<Coupon>();
                    XmlNodeList nodes = _doc.GetElementsByTagName("added");
                    // Each added element becomes one Coupon from its mode and value attributes; an
                    // OK reply with no added elements still fires eCoupon with an empty list.
                    foreach (XmlElement el in nodes) {
                        list.Add(new Coupon(el.GetAttribute("mode"), el.GetAttribute("value")));
                    }
                    Invoker.Invoke(onCoupon, list);
                }
                    break;
                case "WRONG_COUPON":
                    dispatchError(ERR_WRONG_COUPON);
                    break;
                case "ALREADY_ACTIVATED":
                    dispatchError(ERR_COUPON_ALREADY_ACTIVASTED);
                    break;
                case "ACTIVATION_DENIED":
                    dispatchError(ERR_COUPON_ACTIVATION_DENIED);
                    break;
            }
        }

        /// <summary>
        /// respAddsub
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respAddsub(XmlDocument _doc, string _cmdState) {
            // Success raises eAddsub, WANT_MORE becomes ERR_WANT_MORE, and any other status
            // produces nothing.
            switch (_cmdState) {
                case CMD_SUCCESS:
                    Invoker.Invoke(onAddsub);
                    break;
                case "WANT_MORE":
                    dispatchError(ERR_WANT_MORE);
                    break;
            }
        }

        /// <summary>
        /// respAuth
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respAuth(XmlDocument _doc, string _cmdState) {
            // Fires for any status other than UNAUTH, which send has already turned into
            // ERR_UNAUTH; the document is not read.
            Invoker.Invoke(onAuthorize);
        }

        /// <summary>
        /// respAuthdata
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respAuthdata(XmlDocument _doc, string _cmdState) {
            // Only OK is handled; the credentials come from the username and password attributes
            // of the first registered element.
            if (_cmdState == CMD_SUCCESS) {
                XmlElement el = (XmlElement)_doc.GetElementsByTagName("registered")[0];
                Invoker.Invoke(onAuthdata, el.GetAttribute("username"), el.GetAttribute("password"));
            }
        }

        /// <summary>
        /// respCaptcha
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respCaptcha(XmlDocument _doc, string _cmdState) {
            // Read without checking the status; the first img element supplies the inner text and
            // a session string, which is separate from the integer session counter.
            XmlElement el = (XmlElement)_doc.GetElementsByTagName("img")[0];
            Invoker.Invoke(onCaptcha, el.InnerText, el.GetAttribute("session"));
        }

        /// <summary>
        /// respChangePass
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respChangePass(XmlDocument _doc, string _cmdState) {
            switch (_cmdState) {
                case CMD_SUCCESS:
                    Invoker.Invoke(onChangePass);
                    break;
                case "WRONG_OLD_PASSWORD":
                    dispatchError(ERR_CP_WRONG_OLD_PASS);
                    break;
            }
        }

        /// <summary>
        /// respChatState
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respChatState(XmlDocument _doc, string _cmdState) {
            // Availability is only whether the status is OK; any other status reports false rather
            // than an error.
            Invoker.Invoke(onChatState, _cmdState == CMD_SUCCESS);
        }

        /// <summary>
        /// respChatRead
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respChatRead(XmlDocument _doc, string _cmdState) {
            // Each msg element raises eChatMsg on its own, with its nick and its
            // fromBase64-decoded body; a reply with no messages raises nothing.
            XmlNodeList nodes = _doc.GetElementsByTagName("msg");
            foreach (XmlElement el in nodes) {
                Invoker.Invoke(onChatMsg, el.GetAttribute("nick"), el.InnerText.fromBase64());
            }
        }

        /// <summary>
        /// respChatWrite
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respChatWrite(XmlDocument _doc, string _cmdState) {
            // Nothing here
        }

        /// <summary>
        /// respCheckUsername
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respCheckUsername(XmlDocument _doc, string _cmdState) {
            // WRONGUSERNAME maps to the same ERR_USERNAME_INCORRECT that respRegister uses.
            switch (_cmdState) {
                case CMD_SUCCESS:
                    Invoker.Invoke(onCheckUsername);
                    break;
                case "USEREXISTS":
                    dispatchError(ERR_USERNAME_USED);
                    break;
                case "WRONGUSERNAME":
                    dispatchError(ERR_USERNAME_INCORRECT);
                    break;
            }
        }

        /// <summary>
        /// respConfigs
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respConfigs(XmlDocument _doc, string _cmdState) {
            // Reads the first config element, passing its fromBase64-decoded body and its code
            // attribute; respSubscribes sends eConfigs the same pair for each subscribe element.
            if (_cmdState != CMD_SUCCESS) return;
            XmlElement el = (XmlElement)_doc.GetElementsByTagName("config")[0];
            Invoker.Invoke(onConfigs, el.InnerText.fromBase64(), el.GetAttribute("code"));
        }

        /// <summary>
        /// respDeposit
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respDeposit(XmlDocument _doc, string _cmdState) {
            // The deposit is passed on as the raw inner text, without parsing, whatever the
            // status.
            XmlElement el = (XmlElement)_doc.GetElementsByTagName("deposit")[0];
            Invoker.Invoke(onDeposit, el.InnerText);
        }

        /// <summary>
        /// respDuration
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respDuration(XmlDocument _doc, string _cmdState) {
            // One Duration per long element, built from its value and price strings; the list
            // keeps document order.
            List<Duration> list = new List<Duration>();
            XmlNodeList nodes = _doc.GetElementsByTagName("long");
            foreach (XmlElement el in nodes) {
                list.Add(new Duration(el.GetAttribute("value"), el.GetAttribute("price")));
            }
            Invoker.Invoke(onDurations, list);
        }

        /// <summary>
        /// respHour
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respHour(XmlDocument _doc, string _cmdState) {
            // Like respChatState, OK means true and any other status means false.
            Invoker.Invoke(onHour, _cmdState == CMD_SUCCESS);
        }

        /// <summary>
        /// respInstructions
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respInstructions(XmlDocument _doc, string _cmdState) {
            // This local map hides the command dictionary field of the same name; it holds value
            // attributes keyed by timestamp.
            Dictionary<string, string> map = new Dictionary<string, string>();
            XmlNodeList elements = _doc.GetElementsByTagName("run");
            foreach(XmlElement el in elements) {
                string time = el.GetAttribute("timestamp");
                // When two run elements share a timestamp, the first one in document order is kept
                // and the later ones are skipped.
                if (!map.ContainsKey(time)) {
                    map.Add(time, el.GetAttribute("value"));
                }
            }
            Invoker.Invoke(onInstructions, map);
        }

        /// <summary>
        /// respIp
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respIp(XmlDocument _doc, string _cmdState) {
            XmlElement el = (XmlElement)_doc.GetElementsByTagName("ip")[0];
            // The vpn flag is true only for the exact attribute value 1; a missing attribute gives
            // an empty string and therefore false.
            Invoker.Invoke(onIp, el.InnerText, el.GetAttribute("country"), el.GetAttribute("city"), el.GetAttribute("vpn") == "1");
        }

        /// <summary>
        /// respLimits
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respLimits(XmlDocument _doc, string _cmdState) {
            XmlElement el = (XmlElement)_doc.GetElementsByTagName("limits")[0];
            int time = 0;
            // If time is missing or not an integer, TryParse leaves 0; the second argument is true
            // only when type is exactly free.
            Int32.TryParse(el.GetAttribute("time"), out time);
            Invoker.Invoke(onLimits, time, el.GetAttribute("type") == "free");
        }

        /// <summary>
        /// respPaysys
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respPaysys(XmlDocument _doc, string _cmdState) {
            {
                // One reply feeds two events: method elements become Paysys entries for ePaysys,
                // then option elements become name/value pairs for ePayvars.
                List<Paysys> list = new List<Paysys>();
                XmlNodeList nodes = _doc.GetElementsByTagName("method");
                foreach (XmlElement el in nodes) {
                    // Each Paysys gets the code, name, url and tpl attributes plus the element's
                    // inner text, in that order.
                    list.Add(new Paysys(el.GetAttribute("code"), el.GetAttribute("name"), el.GetAttribute("url"), el.GetAttribute("tpl"), el.InnerText));
                }
                Invoker.Invoke(onPaysys, list);
            }
            {
                Dictionary<string, string> map = new Dictionary<string, string>();
                XmlNodeList nodes = _doc.GetElementsByTagName("option");
                foreach (XmlElement el in nodes) {
                    // Option pairs are keyed by the name attribute and hold the value attribute.
                    map.Add(el.GetAttribute("name"), el.GetAttribute("value"));
                }
                Invoker.Invoke(onPayvars, map);
            }
        }

        /// <summary>
        /// Обработка ответа регистрации
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respRegister(XmlDocument _doc, string _cmdState) {
            // OK raises eRegister and five failure codes become distinct ERR_ values; an unlisted
            // status raises nothing.
            switch (_cmdState) {
                case CMD_SUCCESS:
                    Invoker.Invoke(onRegister);
                    break;
                case "ERRORCODE":
                    dispatchError(ERR_REG_CODE);
                    break;
                case "ERRORSESSION":
                    dispatchError(ERR_REG_SESSION);
                    break;
                case "ERROREXIST":
                    dispatchError(ERR_REG_USER_EXIST);
                    break;
                case "WRONGUSERNAME":
                    dispatchError(ERR_USERNAME_INCORRECT);
                    break;
                case "NOT_SUPPORTED_MAIL":
                    dispatchError(ERR_NOT_SUP_MAIL);
                    break;
            }
        }

        /// <summary>
        /// respServersload
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respServersload(XmlDocument _doc, string _cmdState) {
            // Keys are server codes upper-cased, so "ab" and "AB" both end up under "AB".
            Dictionary<string, int> map = new Dictionary<string, int>();
            XmlNodeList nodes = _doc.GetElementsByTagName("server");
            foreach (XmlElement el in nodes) {
                int load;
                // An unreadable load attribute leaves load at 0, and the server is still added
                // with that value.
                Int32.TryParse(el.GetAttribute("load"), out load);
                map.Add(el.GetAttribute("code").ToUpper(), load);
            }
            Invoker.Invoke(onServersload, map);
        }

        /// <summary>
        /// Обработка ответа со списком sms-гейтов
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respSms(XmlDocument _doc, string _cmdState) {
            // transit and smsid are read from the first element of each name anywhere in the
            // document; the rest is built as a tree of country, provider and payment.
            Sms sms = new Sms(_doc.GetElementsByTagName("transit")[0].InnerText, _doc.GetElementsByTagName("smsid")[0].InnerText);
            foreach (XmlElement _country in _doc.GetElementsByTagName("country")) {
                SmsCountry country = new SmsCountry(_country.GetAttribute("code"));
                // GetElementsByTagName on an element searches only its descendants, so each
                // country and provider collects just the items nested under it.
                foreach (XmlElement _provider in _country.GetElementsByTagName("provider")) {
                    Provider provider = new Provider(_provider.GetAttribute("code"), _provider.GetAttribute("name"));
                    foreach (XmlElement _payment in _provider.GetElementsByTagName("payment")) {
                        provider.Add(new Payment(_payment.GetAttribute("prefix"), _payment.GetAttribute("number"), _payment.GetAttribute("price"), _payment.GetAttribute("usd"), _payment.GetAttribute("currency"), _payment.GetAttribute("vat"), _payment.InnerText));
                    }
                    // provider.Reverse() runs once the provider holds all of its payments and
                    // before it is attached to the country.
                    provider.Reverse();
                    country.Add(provider);
                }
                sms.Add(country);
            }
            Invoker.Invoke(onSms, sms);
        }

        /// <summary>
        /// Обработка ответа со списком подписок
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respSubscribes(XmlDocument _doc, string _cmdState) {
            // Коллекция номеров стран к которым есть доступ
            List<Country> list = new List<Country>();

            // Обрабатываем нод: отделяем список стран от сертификата
            foreach (XmlElement subscribe in _doc.GetElementsByTagName("subscribe")) {
                // Each subscribe element yields both a Country and an eConfigs call, so configs
                // arrive one per subscribed code before eCert and eSubscribes fire.
                list.Add(new Country(subscribe.GetAttribute("code"), subscribe.GetAttribute("sid"), subscribe.GetAttribute("priority")));
                Invoker.Invoke(onConfigs, subscribe.InnerText.fromBase64(), subscribe.GetAttribute("code"));
            }
            foreach (XmlElement unvailalbe in _doc.GetElementsByTagName("unavailalbe")) {
                // Unavailable entries join the same list, but with fixed sid and priority strings
                // instead of values read from the reply.
                list.Add(new Country(unvailalbe.GetAttribute("code"), "-2", "100"));
            }

            // Сертификат
            Invoker.Invoke(onCert, Convert.FromBase64String(_doc.GetElementsByTagName("pkcs12")[0].InnerText));

            // Список стран к которым есть доступ
            Invoker.Invoke(onSubscribes, list);

            // Необходимость перелогиниться
            bool need_auth = _doc.GetElementsByTagName("need_auth")[0].InnerText == "1";
            // eNeedAuth fires last, after the certificate and the country list, and only when
            // need_auth holds exactly 1.
            if (need_auth) {
                // Авторизоваться заново
                Invoker.Invoke(onNeedAuth);
            }
        }

        /// <summary>
        /// respVersion
        /// </summary>
        /// <param name="_doc"></param>
        /// <param name="_cmdState"></param>
        private void respVersion(XmlDocument _doc, string _cmdState) {
            int version;
            // A version that is not an integer leaves version at 0, and eVersion still fires with
            // that 0.
            Int32.TryParse(_doc.GetElementsByTagName("version")[0].InnerText, out version);
            Invoker.Invoke(onVersion, version);
        }

        #endregion

    }
}
