/*
 * View model for the dialog that creates or edits a mail account. Assigning MailAccount keeps a
 * clone as the pre-edit snapshot. Each bound property then writes straight into the live account
 * model and raises its own change notification. The setters that feed validation also re-raise
 * CanSave. CanSave combines the count of binding errors reported to the view model, required-field
 * checks, numeric ranges and a duplicate-ID check against MailAccounts and the snapshot. The Save
 * and Cancel commands close the dialog through CloseDialogAction with true or false.
 */
using StartMenuDotWPF.Gui.Preference.Types;
using lorvoFen.mvvm;
using System;
using System.Collections.Generic;

namespace StartMenuDotWPF.Gui.Preference
{
    /// <remarks>
    /// メール アカウント新規 or 編集 ダイアログ ViewModel。
    /// 
    /// データバインディングの UpdateSourceTrigger を PropertyChanged で VM に値をすぐ同期して入力チェックをする場合、
    /// 出力値を null にするか、例外発生の場合もそのまま例外に落とすと、入力が何もなかった場合、空の入力中でも
    /// 例外エラー等になるため、何も行わなかったり、互換性のある例外を捕まえて別処理にするなど、回避する必要がある。
    /// </remarks>
    public class AccountEditViewModel : ViewModelBase
    {
        #region 定数 (private)
        /// <summary>
        /// These names must match the public property names below, or bindings will miss the change
        /// notifications raised with them.
        /// </summary>
        private readonly string PROPERTYNAME_ACCOUNT_ID       = "AccountID";
        private readonly string PROPERTYNAME_ACCOUNT_NAME     = "AccountName";
        private readonly string PROPERTYNAME_ACCOUNT_HOST     = "Host";
        private readonly string PROPERTYNAME_ACCOUNT_USER     = "User";
        private readonly string PROPERTYNAME_ACCOUNT_PASS     = "Password";
        private readonly string PROPERTYNAME_ACCOUNT_PORT     = "Port";
        private readonly string PROPERTYNAME_ACCOUNT_INTERVAL = "Interval";
        private readonly string PROPERTYNAME_VALID_SAVE       = "CanSave";

        private readonly string COMMAND_SAVE   = "Command.Save";
        private readonly string COMMAND_CANCEL = "Command.Cancel";
        #endregion
		#region 変数 (private)
        /// <summary>
        /// _mailAccount is the model being edited in place. _prevAccount is a separate clone taken
        /// when MailAccount is assigned, so it keeps the values from before the edit.
        /// </summary>
        private AccountModel _mailAccount;
        private AccountModel _prevAccount;
        private int _errorCount;
        #endregion

        #region プロパティ
        /// <summary>すでに作成されているアカウント情報群。</summary>
        public Dictionary<string, AccountModel> MailAccounts { get; set; }

        /// <summary>編集対象のメール アカウント情報。</summary>
        public AccountModel MailAccount
        {
            get 
            { 
                return this._mailAccount; 
            }
            set 
            { 
                this._mailAccount = value;
                // The snapshot is taken on every assignment, so assigning a new account also
                // resets the comparison base used by CanSave and by PreviousAccountID.
                this._prevAccount = (AccountModel)this._mailAccount.Clone();
                RaisePropertyChanged( PROPERTYNAME_ACCOUNT_ID );
                RaisePropertyChanged( PROPERTYNAME_ACCOUNT_NAME );
                RaisePropertyChanged( PROPERTYNAME_ACCOUNT_HOST );
                RaisePropertyChanged( PROPERTYNAME_ACCOUNT_PORT );
                RaisePropertyChanged( PROPERTYNAME_ACCOUNT_USER );
                RaisePropertyChanged( PROPERTYNAME_ACCOUNT_PASS );
                RaisePropertyChanged( PROPERTYNAME_ACCOUNT_INTERVAL );
            }
        }

        /// <summary>更新前のアカウントID。</summary>
        public string PreviousAccountID
        {
            get { return this._prevAccount.AccountID; }
        }

        /// <summary>更新前のアカウント情報。</summary>
        public AccountModel PreviousAccount
        { 
            get { return this._prevAccount; }
        }

        /// <summary>アカウントID。</summary>
        public string AccountID
        {
            get 
            { 
                return this._mailAccount.AccountID; 
            }
            set 
            { 
                // The view writes directly into the live model, so the snapshot is the only record
                // of the pre-edit values. A changed ID also re-raises CanSave, because the
                // duplicate check depends on it.
                this._mailAccount.AccountID = value;
                RaisePropertyChanged( PROPERTYNAME_ACCOUNT_ID );
                RaisePropertyChanged( PROPERTYNAME_VALID_SAVE );
            }
        }

        /// <summary>アカウント名。</summary>
        public string AccountName
        {
            get 
            { 
                return this._mailAccount.Name; 
            }
            set 
            { 
                // Only the name change is announced here: the name takes no part in CanSave.
                this._mailAccount.Name = value;
                RaisePropertyChanged( PROPERTYNAME_ACCOUNT_NAME );
            }
        }

        /// <summary>POPサーバホスト名。</summary>
        public string Host
        {
            get 
            { 
                return this._mailAccount.Host; 
            }
            set 
            { 
                this._mailAccount.Host = value;
                RaisePropertyChanged( PROPERTYNAME_ACCOUNT_HOST );
                RaisePropertyChanged( PROPERTYNAME_VALID_SAVE );
            }
        }

        /// <summary>ユーザID。</summary>
        public string User
        {
            get 
            { 
                return this._mailAccount.UserId; 
            }
            set 
            { 
                this._mailAccount.UserId = value;
                RaisePropertyChanged( PROPERTYNAME_ACCOUNT_USER );
                RaisePropertyChanged( PROPERTYNAME_VALID_SAVE );
            }
        }
        
        /// <summary>パスワード</summary>
        public string Password
        {
            get 
            { 
                return this._mailAccount.Password; 
            }
            set 
            { 
                this._mailAccount.Password = value;
                RaisePropertyChanged( PROPERTYNAME_ACCOUNT_PASS );
                RaisePropertyChanged( PROPERTYNAME_VALID_SAVE );
            }
        }

        /// <summary>ポート番号。</summary>
        public int Port
        {
            get 
            { 
                return this._mailAccount.Port;  
            }
            set 
            { 
                this._mailAccount.Port = value;
                RaisePropertyChanged( PROPERTYNAME_ACCOUNT_PORT );
                RaisePropertyChanged( PROPERTYNAME_VALID_SAVE );
            }
        }

        /// <summary>更新時間。</summary>
        public int Interval
        {
            get 
            { 
                return this._mailAccount.Interval; 
            }
            set 
            { 
                // Only Interval's own notification is raised here, so a change to the interval
                // alone does not re-raise CanSave.
                this._mailAccount.Interval = value;
                RaisePropertyChanged( PROPERTYNAME_ACCOUNT_INTERVAL );
            }
        }

        /// <summary>バインディングエラー数。</summary>
        public int ErrorCount
        {
            get { return this._errorCount; }
            // Any positive count blocks saving. Re-raising CanSave lets the Save button react as
            // soon as a binding error appears or clears.
            set 
            { 
                this._errorCount = value; 
                RaisePropertyChanged( PROPERTYNAME_VALID_SAVE );
            }
        }

        /// <summary>保存命令を実行可能かどうか。</summary>
        public bool CanSave
        {
            // The checks run in a fixed order and return false at the first failure. Example:
            // editing account "work" and keeping that ID skips the duplicate lookup. Renaming it
            // to "home" while "home" already exists in MailAccounts fails. A port of 0 or 65536
            // fails, and so does an interval of 59.
            get 
            {
                // 入力エラーあり。
                if( 0 < this.ErrorCount ) return false;

                // アカウントID未入力。
                if( this.MailAccount.AccountID == null || this.MailAccount.AccountID.Length == 0 ) return false;

                // 編集後アカウントIDが新規、もしくはIDが変わった時に重複しているかどうか。
                if( this.MailAccount.AccountID != this.PreviousAccount.AccountID && this.MailAccounts.ContainsKey(this.MailAccount.AccountID) )
                {
                    return false;
                }

                // ホスト名未入力。
                if( this.MailAccount.Host == null || this.MailAccount.Host.Length == 0 ) return false;
                // ユーザID未入力。
                if( this.MailAccount.UserId == null || this.MailAccount.UserId.Length == 0 ) return false;
                // パスワード未入力。
                if( this.MailAccount.Password == null || this.MailAccount.Password.Length == 0 ) return false;

                // ポート値不正
                if( this.MailAccount.Port < 1 || 65535 < this.MailAccount.Port ) return false;
                // 間隔値不正
                if( this.MailAccount.Interval < 60 ) return false;

                // Reached only when every field is filled and in range and the ID does not clash.
                return true;
            }
        }

        /// <summary>ダイアログを閉じるアクション。</summary>
        public Action<bool> CloseDialogAction
        {
            // The getter is private, so only the commands below invoke the action; the dialog's
            // owner supplies it through the setter.
            private get;
            set;
        }
        #endregion

        #region [public] コマンド
        /// <summary>保存、OK コマンド。</summary>
        public DelegateCommand Save
        {
            get
            {
                return GetDelegateCommand( COMMAND_SAVE, SaveCommandImpl );
            }
        }

        /// <summary>キャンセル コマンド。</summary>
        public DelegateCommand Cancel
        {
            get
            {
                return GetDelegateCommand( COMMAND_CANCEL, CancelCommandImpl );
            }
        }
        #endregion

        #region [public] 構築
        /// <summary>EditViewModel コンストラクタ。</summary>
        public AccountEditViewModel()
        {
			// Starting with an empty model means the property getters and CanSave have a live
			// account and a snapshot to read before the caller assigns the real account.
			this.MailAccount = new AccountModel();
            this.CloseDialogAction = null;
        }
        #endregion

        #region [private] 命令発行処理
        /// <summary>保存、OK 命令。</summary>
        private void SaveCommandImpl()
        {
            // With no close action assigned, the command throws instead of leaving the dialog open
            // with no feedback.
            if( this.CloseDialogAction == null )
            {
                throw new InvalidOperationException( "Not Specify CloseDialogAction on AccountEditViewModel." );
            }
            // Passing true tells the owner to keep the edits. CancelCommandImpl passes false and
            // does not restore the snapshot itself, so reverting is left to the owner.
            this.CloseDialogAction( true );
        }

        /// <summary>取消 命令。</summary>
        private void CancelCommandImpl()
        {
            if( this.CloseDialogAction == null )
            {
                throw new InvalidOperationException( "Not Specify CloseDialogAction on AccountEditViewModel." );
            }
            this.CloseDialogAction( false );
        }
        #endregion
    }
}
