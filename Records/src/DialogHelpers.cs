/*
 * Shows a folder-selection dialog and reports the chosen path through a wrapped OpenFileDialog. On
 * Windows NT 6 and later, FolderPicker drives that dialog's internal native dialog by reflection.
 * ReflectionInvoker loads a referenced assembly, resolves non-public types and calls non-public
 * members whose names come from the string table. Other systems fall back to FolderBrowserDialog,
 * with OwnerWindow turning a raw handle into the IWin32Window that ShowDialog needs. Callers set
 * Title and InitialDirectory, call Show or ShowWithOwner, read FileName and then dispose the
 * picker.
 */
namespace Records
{
    /// <summary>
    /// 對話框輔助類別。
    /// </summary>
    internal class DialogHelpers
    {
        /// <summary>
        /// 建構。
        /// </summary>
        public DialogHelpers()
        {
        }

        /// <summary>
        /// 資料夾瀏覽對話框。
        /// </summary>
        public class FolderPicker : System.IDisposable
        {
            /// <summary>
            /// <see cref="System.Windows.Forms.OpenFileDialog"/> 物件。
            /// </summary>
            private System.Windows.Forms.OpenFileDialog dialog;

            /// <summary>
            /// 建構。
            /// </summary>
            public FolderPicker()
            {
                // The OpenFileDialog itself is never shown with ShowDialog; it carries the
                // settings, supplies the native dialog on the reflective path and holds the result
                // in FileName.
                dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.Filter = App.Strings.StringTable.FolderPickerFilter();
                dialog.AddExtension = false;
                // With CheckFileExists and AddExtension off, the dialog neither demands an
                // existing file nor appends an extension to the chosen name; Multiselect off keeps
                // a single FileName.
                dialog.CheckFileExists = false;
                dialog.DereferenceLinks = true;
                dialog.Multiselect = false;
            }

            /// <summary>
            /// 初始目錄。
            /// </summary>
            public string InitialDirectory
            {
                get { return dialog.InitialDirectory; }
                // A null or empty value is replaced by the process's current directory, so setting
                // "" makes the dialog start in Environment.CurrentDirectory.
                set { dialog.InitialDirectory = value == null || value.Length == 0 ? System.Environment.CurrentDirectory : value; }
            }

            /// <summary>
            /// 對話方塊標題。
            /// </summary>
            public string Title
            {
                get { return dialog.Title; }
                // Only null falls back to the string-table default title; an empty string is kept
                // and, on the fallback path, becomes an empty description.
                set { dialog.Title = value == null ? App.Strings.StringTable.DefaultFolderPickerTitle() : value; }
            }

            /// <summary>
            /// 所選的資料夾路徑。
            /// </summary>
            public string FileName
            {
                // Read-only here; the FolderBrowserDialog path writes its selection into the
                // wrapped dialog so it is reported through this property.
                get { return dialog.FileName; }
            }

            /// <summary>
            /// 釋放資源。
            /// </summary>
            public void Dispose() => dialog.Dispose();

            /// <summary>
            /// 顯示資料夾瀏覽對話框。
            /// </summary>
            public bool Show() => ShowWithOwner(System.IntPtr.Zero);

            /// <summary>
            /// 顯示資料夾瀏覽對話框。
            /// </summary>
            /// <param name="hWndOwner">擁有者視窗控制代碼。</param>
            public bool ShowWithOwner(System.IntPtr hWndOwner)
            {
                bool result = false;
                // Windows major version 6 and above take the reflective path; anything earlier, and
                // any other system (Mono on Linux also reports 6 and up), uses FolderBrowserDialog.
                if (System.Environment.OSVersion.Platform == System.PlatformID.Win32NT && System.Environment.OSVersion.Version.Major >= 6)
                {
                    ReflectionInvoker binder = new ReflectionInvoker(App.Strings.StringTable.WindowsFormsAssemblyName());
                    System.UInt32 adviseCookie = 0;
                    // Methods called on fileDialog are looked up on typeofFileDialogNative, not on
                    // fileDialog's runtime type.
                    System.Type typeofFileDialogNative = binder.ResolveType(App.Strings.StringTable.FileDialogNativeTypeName());
                    object fileDialog = binder.InvokeMethod(dialog, App.Strings.StringTable.CreateVistaDialogMethodName());
                    binder.InvokeMethod(dialog, App.Strings.StringTable.OnBeforeVistaDialogMethodName(), new object[] { fileDialog });
                    // Binding against typeof(FileDialog) rather than OpenFileDialog finds a method
                    // declared on FileDialog even if private, since non-public lookups on a
                    // derived type skip private members of base types.
                    System.UInt32 options = (System.UInt32)binder.InvokeMethod(typeof(System.Windows.Forms.FileDialog), dialog, App.Strings.StringTable.GetOptionsMethodName());
                    // ORing keeps every existing option flag and adds only the bits of the static
                    // field read here, before SetOptions writes them back.
                    options |= (System.UInt32)binder.GetFieldValue(App.Strings.StringTable.DialogOptionsTypeName(), App.Strings.StringTable.PickFoldersFieldName());
                    binder.InvokeMethod(typeofFileDialogNative, fileDialog, App.Strings.StringTable.SetOptionsMethodName(), new object[] { options });
                    // CreateInstance tries each public constructor with the wrapped dialog and
                    // returns null if none accepts it.
                    object pfde = binder.CreateInstance(App.Strings.StringTable.DialogEventsTypeName(), new object[] { dialog });
                    // An explicit array is kept because reflection writes the out cookie back into
                    // element 1, which the next lines read.
                    object[] adviseParametersWithOutputs = new object[] { pfde, adviseCookie };
                    binder.InvokeMethod2(typeofFileDialogNative, fileDialog, App.Strings.StringTable.AdviseMethodName(), adviseParametersWithOutputs);
                    adviseCookie = (System.UInt32)adviseParametersWithOutputs[1];
                    try
                    {
                        // Zero is read as success; any nonzero result gives false.
                        int num = (int)binder.InvokeMethod(typeofFileDialogNative, fileDialog, App.Strings.StringTable.ShowMethodName(), new object[] { hWndOwner });
                        result = (num == 0);
                    }
                    finally
                    {
                        // Unadvise runs even if Show throws, and KeepAlive keeps pfde reachable
                        // until after that call so it cannot be collected while the native dialog
                        // may still use it.
                        binder.InvokeMethod(typeofFileDialogNative, fileDialog, App.Strings.StringTable.UnadviseMethodName(), new object[] { adviseCookie });
                        System.GC.KeepAlive(pfde);
                    }
                }
                else
                {
                    // Created per call and disposed by the using block; it takes its description
                    // from Title and its start folder from InitialDirectory.
                    using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
                    {
                        folderBrowserDialog.Description = this.Title;
                        folderBrowserDialog.SelectedPath = InitialDirectory;
                        folderBrowserDialog.ShowNewFolderButton = false;
                        // Any result other than OK returns false at once and leaves FileName
                        // unchanged.
                        if (folderBrowserDialog.ShowDialog(new OwnerWindow(hWndOwner)) != System.Windows.Forms.DialogResult.OK)
                        {
                            return false;
                        }
                        dialog.FileName = folderBrowserDialog.SelectedPath;
                        result = true;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// 包裝 Win32 視窗 hWnd。
        /// </summary>
        public class OwnerWindow : System.Windows.Forms.IWin32Window
        {
            /// <summary>
            /// hWnd 識別碼。
            /// </summary>
            private System.IntPtr handle;

            /// <summary>
            /// 建構。
            /// </summary>
            public OwnerWindow(System.IntPtr hWnd)
            {
                handle = hWnd;
            }

            /// <summary>
            /// 讀取:hWnd 識別碼。
            /// </summary>
            public System.IntPtr Handle { get { return handle; } }
        }

        /// <summary>
        /// 反射呼叫輔助。
        /// </summary>
        public class ReflectionInvoker
        {
            /// <summary>
            /// 命名空間前綴。
            /// </summary>
            private string namespacePrefix;

            /// <summary>
            /// 已加載組件。
            /// </summary>
            private System.Reflection.Assembly assembly;

            /// <summary>
            /// 建構。
            /// </summary>
            /// <param name="localNamespace">組件及命名空間名稱。</param>
            public ReflectionInvoker(string localNamespace) : this(localNamespace, localNamespace)
            {
            }

            /// <summary>
            /// 建構。
            /// </summary>
            /// <param name="localNamespace">組件名稱開頭。</param>
            /// <param name="parentNamespace">命名空間名稱。</param>
            public ReflectionInvoker(string localNamespace, string parentNamespace)
            {
                // namespacePrefix goes before each type name in ResolveType, while localNamespace
                // only selects the assembly; the one-argument constructor passes the same string
                // for both.
                namespacePrefix = parentNamespace;
                assembly = null;
                // Only assemblies referenced by the executing assembly are searched, and the first
                // whose full name starts with localNamespace is loaded; if none matches, assembly
                // stays null and ResolveType throws NullReferenceException.
                foreach (System.Reflection.AssemblyName assemblyName in System.Reflection.Assembly.GetExecutingAssembly().GetReferencedAssemblies())
                {
                    if (assemblyName.FullName.StartsWith(localNamespace))
                    {
                        assembly = System.Reflection.Assembly.Load(assemblyName);
                        break;
                    }
                }
            }

            /// <summary>
            /// 取類型。
            /// </summary>
            /// <param name="fullTypeName">物件路徑名稱。</param>
            public System.Type ResolveType(string fullTypeName)
            {
                System.Type type = null;
                // Every dot starts a nesting level: the first segment is a top-level type after
                // namespacePrefix and the separator, and each later one is nested in the previous,
                // so "A.B" resolves A, then its nested B.
                string[] array = fullTypeName.Split(new char[] { '.' });
                if (array.Length != 0)
                {
                    type = assembly.GetType(namespacePrefix + App.Strings.StringTable.TypeNameSeparator() + array[0]);
                }
                for (int i = 1; i < array.Length; i++)
                {
                    // Only non-public nested types are found; a missing level yields null,
                    // returned if it is the last segment, otherwise the next iteration throws
                    // NullReferenceException.
                    type = type.GetNestedType(array[i], System.Reflection.BindingFlags.NonPublic);
                }
                return type;
            }

            /// <summary>
            /// 創建類型實例。
            /// </summary>
            /// <param name="fullTypeName">物件路徑名稱。</param>
            /// <param name="parameters">傳遞實例參數。</param>
            public object CreateInstance(string fullTypeName, params object[] parameters)
            {
                // Each public constructor is tried with the same arguments; any exception, from a
                // mismatched signature or from the constructor itself, moves on to the next.
                System.Reflection.ConstructorInfo[] constructors = this.ResolveType(fullTypeName).GetConstructors();
                object result;
                foreach (System.Reflection.ConstructorInfo constructorInfo in constructors)
                {
                    try
                    {
                        result = constructorInfo.Invoke(parameters);
                    }
                    catch
                    {
                        continue;
                    }
                    return result;
                }
                return null;
            }

            /// <summary>
            /// 調用類型方法。
            /// </summary>
            /// <param name="instance">物件實例。</param>
            /// <param name="methodName">方法名稱。</param>
            /// <param name="parameters">傳遞方法參數。</param>
            public object InvokeMethod(object instance, string methodName, params object[] parameters)
            {
                // The params overloads only forward to InvokeMethod2, whose plain array lets a
                // caller read back out or ref values.
                return this.InvokeMethod2(instance, methodName, parameters);
            }

            /// <summary>
            /// 調用類型方法。
            /// </summary>
            /// <param name="instance">物件實例。</param>
            /// <param name="methodName">方法名稱。</param>
            /// <param name="args">傳遞方法參數。</param>
            public object InvokeMethod2(object instance, string methodName, object[] args)
            {
                // Binds against the runtime type of instance, so a null instance throws
                // NullReferenceException here.
                return this.InvokeMethod2(instance.GetType(), instance, methodName, args);
            }

            /// <summary>
            /// 調用類型方法。
            /// </summary>
            /// <param name="type">類型。</param>
            /// <param name="instance">物件實例。</param>
            /// <param name="methodName">方法名稱。</param>
            /// <param name="parameters">傳遞方法參數。</param>
            /// <returns>調用方法後的傳回值。</returns>
            public object InvokeMethod(System.Type type, object instance, string methodName, params object[] parameters)
            {
                return this.InvokeMethod2(type, instance, methodName, parameters);
            }

            /// <summary>
            /// 調用類型方法。
            /// </summary>
            /// <param name="type">類型。</param>
            /// <param name="instance">物件實例。</param>
            /// <param name="methodName">方法名稱。</param>
            /// <param name="args">傳遞方法參數。</param>
            /// <returns>調用方法後的傳回值。</returns>
            public object InvokeMethod2(System.Type type, object instance, string methodName, object[] args)
            {
                // Only instance methods, public or not, are found; overloaded names throw
                // AmbiguousMatchException, a missing name gives null and then
                // NullReferenceException, and target exceptions arrive wrapped in
                // TargetInvocationException.
                return type.GetMethod(methodName, (System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)).Invoke(instance, args);
            }

            /// <summary>
            /// 取得屬性值。
            /// </summary>
            /// <param name="instance">物件實例。</param>
            /// <param name="propertyName">屬性名稱。</param>
            public object GetPropertyValue(object instance, string propertyName)
            {
                return this.GetPropertyValue(instance.GetType(), instance, propertyName);
            }

            /// <summary>
            /// 取得屬性值。
            /// </summary>
            /// <param name="type">類型。</param>
            /// <param name="instance">物件實例。</param>
            /// <param name="propertyName">屬性名稱。</param>
            public object GetPropertyValue(System.Type type, object instance, string propertyName)
            {
                // Same binding rules as InvokeMethod2, reading an instance property with no index
                // arguments.
                return type.GetProperty(propertyName, (System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)).GetValue(instance, null);
            }

            /// <summary>
            /// 取欄位值。
            /// </summary>
            /// <param name="fullTypeName">物件路徑名稱。</param>
            /// <param name="fieldName">欄位名稱。</param>
            public object GetFieldValue(string fullTypeName, string fieldName)
            {
                // GetField without flags matches public fields only, and the null target means
                // only a static field can be read; the caller casts the boxed value.
                return this.ResolveType(fullTypeName).GetField(fieldName).GetValue(null);
            }
        }
    }
}
