namespace Ellemex.Framework.Picker {
    /// <summary>
    /// NewFolderDialog
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    public partial class NewFolderDialog : Ellemex.Framework.UXLibrary.Controls.ToolWindow, System.Windows.Markup.IComponentConnector {
        internal System.Windows.Controls.TextBox FolderName;
        
        internal System.Windows.Controls.TextBlock ErrorText;
        
        internal System.Windows.Controls.StackPanel stackOkCancel;
        
        internal System.Windows.Controls.Button btnOk;
        
        internal System.Windows.Controls.Button btnCancel;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Elterix.Picker;component/newfolderdialog.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\NewFolderDialog.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 11 "..\..\NewFolderDialog.xaml"
            this.FolderName = ((System.Windows.Controls.TextBox)(target));
            
            #line default
            #line hidden
            
            #line 11 "..\..\NewFolderDialog.xaml"
            this.FolderName.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.FolderName_TextChanged);
            
            #line default
            #line hidden
            return;
            case 2:
            this.ErrorText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 3:
            this.stackOkCancel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 4:
            this.btnOk = ((System.Windows.Controls.Button)(target));
            
            #line 28 "..\..\NewFolderDialog.xaml"
            this.btnOk.Click += new System.Windows.RoutedEventHandler(this.OnOK);
            
            #line default
            #line hidden
            return;
            case 5:
            this.btnCancel = ((System.Windows.Controls.Button)(target));
            
            #line 29 "..\..\NewFolderDialog.xaml"
            this.btnCancel.Click += new System.Windows.RoutedEventHandler(this.OnCancel);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}
