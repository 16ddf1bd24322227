// 替代品：厂商日志程序集 NovelLogManagement 的替代实现（该程序集无法获得）。
// 只包含 ZaldaLor 调用的成员：Log4NetLevel 与 NovelLog.WriteLog，每次调用都交给 log4net。
using System;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Layout;

namespace NovelLogManagement
{
    public enum Log4NetLevel
    {
        DEBUG,
        INFO,
        WARN,
        ERROR
    }

    public static class NovelLog
    {
        static NovelLog()
        {
            // 只在代码中配置一次，输出到控制台
            PatternLayout layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            layout.ActivateOptions();
            ConsoleAppender appender = new ConsoleAppender();
            appender.Layout = layout;
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(NovelLog).Assembly), appender);
        }

        /// <summary>
        /// 以 module 命名的 logger 按 level 写出 string.Format(format, args)；app 只是调用方的名字。
        /// </summary>
        public static void WriteLog(Log4NetLevel level, string app, string module, string format, params object[] args)
        {
            ILog log = LogManager.GetLogger(typeof(NovelLog).Assembly, module);
            string message = string.Format(format, args);
            switch (level)
            {
                case Log4NetLevel.DEBUG:
                    log.Debug(message);
                    break;
                case Log4NetLevel.INFO:
                    log.Info(message);
                    break;
                case Log4NetLevel.WARN:
                    log.Warn(message);
                    break;
                default:
                    log.Error(message);
                    break;
            }
        }
    }
}
