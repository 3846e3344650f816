/*
 * Turns a result object into an HTTP reply, either by writing straight to an HttpResponse or by
 * building an MVC ActionResult. Both paths branch the same way: only status codes below 300 carry
 * a body, file-status requests send the client status as JSON, and file or thumbnail requests send
 * raw bytes. Any other case, or a result holding an exception, yields only the status code.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Text;
using Backload.Contracts.Context;
using System.Web.Script.Serialization;

namespace Backload.Helper
{
    public class ResultCreator
    {

        public static void Write(HttpResponse response, IBackloadResult result)
        {
            // The status is set first so that error results, which skip every branch below, still
            // reach the client with their code and an empty body.
            response.StatusCode = (int)result.HttpStatusCode;

            if ((int)result.HttpStatusCode < 300)
            {
                if (result.RequestType == RequestType.FileStatus)
                {
                    // The cast needs file-status results to implement IFileStatusResult; if one
                    // does not, it throws InvalidCastException.
                    var fileStatusResult = (IFileStatusResult)result;
                    var serializer = new JavaScriptSerializer();

                    if (fileStatusResult.ClientStatus != null && result.Exception == null)
                    {
                        response.Write(serializer.Serialize(fileStatusResult.ClientStatus));
                    }
                }
                else if (result.RequestType == RequestType.File || result.RequestType == RequestType.FileThumb)
                {
                    var fileDataResult = (IFileDataResult)result;

                    if (fileDataResult.FileData != null && result.Exception == null)
                    {
                        response.BinaryWrite(fileDataResult.FileData);
                    }
                }
            }
        }

        public static ActionResult Create(IBackloadResult result)
        {
            if ((int)result.HttpStatusCode < 300)
            {
                if (result.RequestType == RequestType.FileStatus)
                {
                    // The cast picks the overload. For example, a 200 FileStatus result goes to
                    // the JSON overload, while a 404 falls through to the status-code result
                    // below.
                    return Create((IJsonResult)result);
                }
                else if (result.RequestType == RequestType.File || result.RequestType == RequestType.FileThumb)
                {
                    return Create((IFileDataResult)result);
                }
            }

            return new HttpStatusCodeResult(result.HttpStatusCode);
        }

        public static ActionResult Create(IJsonResult result)
        {
            object objectToSend = null;

            // A ResultType other than Object or Message leaves objectToSend null, so a bare
            // status-code result is returned.
            if (result.ResultType == ResultType.Object)
            {
                objectToSend = ((IFileStatusResult)result).ClientStatus;
            }
            else if (result.ResultType == ResultType.Message)
            {
                objectToSend = ((ICoreResult)result).ResultObject;
            }

            if (objectToSend != null && result.Exception == null)
            {
                return new JsonResult
                {
                    Data = objectToSend,
                    ContentType = result.ContentType,
                    ContentEncoding = Encoding.UTF8,
                    MaxJsonLength = int.MaxValue,
                    RecursionLimit = null,
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }

            return new HttpStatusCodeResult(result.HttpStatusCode);
        }

        public static ActionResult Create(IFileDataResult result)
        {
            if (result.FileData != null && result.Exception == null)
            {
                return new FileContentResult(result.FileData, result.ContentType);
            }

            return new HttpStatusCodeResult(result.HttpStatusCode);
        }
    }
}
