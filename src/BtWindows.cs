/*
 * Loads an assembly from embedded resource bytes once at construction, then lets callers invoke
 * its `BtWindow.BtWindow` methods by name through reflection.
 */
using System;

namespace ElriDor
{
    /// <summary>
    /// 实例化C#窗体代码库对象
    /// </summary>
    class BtWindows
    {

        private System.Reflection.Assembly btOuterAsm = null;
        private Type btType = null;
        public BtWindows()
        {
            btOuterAsm = System.Reflection.Assembly.Load(Properties.Resources.BtWindow);
            btType = btOuterAsm.GetType("BtWindow.BtWindow");
        }

        public object ShowWindows(string method, object[] parameters)
        {

            System.Reflection.MethodInfo methodInfo = btType.GetMethod(method);

            // A null target means only static methods can be invoked this way.
            object ret = methodInfo.Invoke(null, parameters);

            // Processes pending window messages before returning the method's result.
            System.Windows.Forms.Application.DoEvents();
            return ret;


        }

    }
}
