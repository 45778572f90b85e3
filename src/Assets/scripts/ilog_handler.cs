/*
 * Implements ILogHandler by passing each formatted message and each exception unchanged to Unity's
 * default logger.
 */
using System.Runtime.CompilerServices;
using System;
using UnityEngine;

public class MyLogHandler : ILogHandler
{
    public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
    {

        Debug.unityLogger.logHandler.LogFormat(logType, context, format, args);// for unity
    }

    public void LogException(Exception exception, UnityEngine.Object context)
    {
        Debug.unityLogger.LogException(exception, context);
    }
}
