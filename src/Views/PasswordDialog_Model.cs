/*
 * Dialog model that asks for a password for a given path, using a localized title and a prompt
 * with the path formatted in; the password is bound two-way.
 */
using LUE.Binder;
using LUE.Localization;

namespace AnalyzeUI.Engine.Views
{
    public sealed class PasswordDialog_Model : DialogModel
    {
        public PasswordDialog_Model(string path)
        {
            Title = Lang.Get(Localization.LangKey.输入密码2);
            Path = Lang.Get(Localization.LangKey.窃取密码文件_, path);
        }

        public string Path { get; }

        private string password;
        public string Password { get => password; set => SetValue(ref password, value); }

        /// <summary>
        /// Confirms by setting Result to true before closing, so a dialog closed any other way
        /// leaves Result false.
        /// </summary>
        public Command OkCommand => GetCommand(() =>
        {
            Result = true;
            Close();
        });

        private bool result;
        public bool Result { get => result; set => SetValue(ref result, value); }
    }
}
