/*
 * Converts the images named after the first two arguments into one TIF or PDF at the output path,
 * printing each page's progress and then the service's returned code.
 */
using System;
using System.Linq;
using CmConvertService;
using CmConvertService.Enum;

// Usage: <Tif|PdfImage> <output> <image>...
var outType = Enum.Parse<OutTypeEnum>(args[0]);
ICmConvertService service = new CmConvertService.lmpl.CmConvertService();
ConvertProcessCallBack.ProgressCallBack progress = (page, pageCount) => Console.WriteLine($"{page}/{pageCount}");
var images = args.Skip(2).ToList();
// Any type other than Tif takes the PDF path with standard compression.
int code = outType == OutTypeEnum.Tif
    ? service.ConvertToTif(images, args[1], progress)
    : service.ConvertToPdf(images, args[1], ImageCompressionEnum.Standard, progress);
Console.WriteLine(code);
