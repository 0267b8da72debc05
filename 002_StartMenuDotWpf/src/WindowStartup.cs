/*
 * Stores a window's startup settings: visibility, topmost state, position, its list of XML item
 * nodes and its mail accounts. Default builds a visible instance at the origin with empty lists.
 * Clone gives the copy new lists: the item nodes themselves are shared, while each mail account is
 * cloned.
 */
using System.Collections.Generic;
using System.Windows;
using lorvoFen.xml;
using StartMenuDotWPF.Gui.Mail;

namespace StartMenuDotWPF
{
	/// <remarks>起動時ウィンドウ情報。</remarks>
	public class WindowStartup : System.ICloneable
	{
		#region プロパティ
        /// <summary>可視状態。</summary>
		public bool Visibility
		 	{ get; set; }

        /// <summary>最前面表示状態。</summary>
		public bool TopMost
		 	{ get; set; }

        /// <summary>表示位置。</summary>
		public Point Location
			{ get; set; }

        /// <summary>要素（項目。リンクとか区切りとか）。</summary>
		public List<XmlNode> Items
			{ get; set; }

        /// <summary>メール アカウント。</summary>
        public List<MailAccount> MailAccounts
            { get; set; }
		#endregion

        #region [public] 構築
        /// <summary>既定の値インスタンスを返します。</summary>
        public static WindowStartup Default
        {
            get 
            {
                // TopMost is not set, so it keeps bool's default of false. Both lists start empty
                // rather than null, which Clone relies on when it enumerates them.
                return new WindowStartup() { 
                    Visibility = true, 
                    Location = new Point( 0, 0 ),
                    Items = new List<XmlNode>(), 
                    MailAccounts = new List<MailAccount>(), 
                };
            }
        }
		#endregion

        #region [public] 複製
        /// <summary>自身の複製情報を返します。</summary>
        public System.Object Clone()
        {
			// The new list holds the same XmlNode references, so changing a node through either
			// instance also changes it in the other.
			var items = new List<XmlNode>();
            foreach (var item in Items)
            {
                items.Add(item);
            }
            var mailAccounts = new List<MailAccount>();
            foreach( var item in MailAccounts )
            {
                // Each account is cloned through its own Clone, so editing the copy's accounts
                // does not affect the original's.
                mailAccounts.Add( (MailAccount)item.Clone() );
            }
            return new WindowStartup() {
                Visibility = this.Visibility, 
                TopMost = this.TopMost,
                Location = this.Location, 
                Items = items,
                MailAccounts = mailAccounts,
            };
        }
        #endregion
    }
}
