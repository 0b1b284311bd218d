/*
 * Saves a signature string as an encrypted file whose location is derived from the session id and
 * serial number. It returns the transfer request describing that file so the caller can pass it
 * on.
 */
using System;
using Common;
using ToolControlSystem;
using Database;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;

namespace ToolControlOperations
{
    public class EmployeeSignatureMaker
    {
        public static WcfFileTransferRequest Save(string sigString, string serialNumber, int sessionId)
        {
            var wcfFileTransferRequest = new WcfFileTransferRequest
            {
                Type = FileTypes.EmployeeSignature,
                TypeIndex = sessionId,
                SerialNumber = serialNumber
            };

            // The locator builds the full path from the request's Type, TypeIndex and
            // SerialNumber, so the request must be filled first.
            var fileTypeLocator = new FileTypesLocator(wcfFileTransferRequest);

            fileTypeLocator.CreateDirectoryIfDoesNotExist();
            KeyManager.SaveEncryptedFile(sigString, fileTypeLocator.FullPath);

            return wcfFileTransferRequest;
        }
    }
}
