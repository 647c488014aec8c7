// Stand-in for CPDFConverterNative.dll, the PDF conversion engine (Windows only), built on
// Debian's poppler-cpp. Poppler does the real PDF work: open with a password, count the pages,
// read each page's text, render pages. The output formats are written plainly: TXT, CSV, RTF,
// HTML and JSON in their own simplest valid form; Word, PowerPoint, Excel, the CSV archive and
// the editable PDF as that same plain text under the caller's name. The licence check always
// refuses, and no OCR key is made.
#include <poppler-document.h>
#include <poppler-page.h>
#include <poppler-page-renderer.h>
#include <poppler-image.h>
#include <sys/stat.h>
#include <unistd.h>
#include <cstdlib>
#include <cstring>
#include <fstream>
#include <memory>
#include <sstream>
#include <string>
#include <vector>

enum { ERR_SUS = 0, ERR_ENCRYPT = 1, ERR_PDFERROR = 5, ERR_FILE = 6 };
enum { LICENSE_ERR_INVALID = 1004 };
enum { IMG_JPEG = 0, IMG_PNG = 1 };

// RenvoNor.ConvertOptions as .NET marshals it (bool as one byte, enums as int)
struct Options {
    bool isOnlyAiTable, isContainImg, isImgsMerge;
    unsigned imgDpi;
    int imgType;
    bool isContainAnnot, isAnnotToImg, isPathToImg, isContainEmptyChar, isFlowLayout;
    int excelMode;
    bool isSingleSheetOfExcel, isAllowOcr, isContainOcrBg;
    int ocrLanguage, htmlOptions;
    bool isCsvMerge;
};

typedef void (*progress_fn)(int page);
typedef int (*ocr_fn)(const char *img_path);

struct Work {
    std::string func, ext, folder, name;
    Options opts;
    std::unique_ptr<poppler::document> doc;
    volatile bool cancelled = false;
};

static std::string g_resource_path;
static ocr_fn g_ocr = nullptr;
static std::vector<std::string> g_ocr_results;

static std::string utf8(const char16_t *s)
{
    poppler::ustring u;
    for (size_t i = 0; s && s[i]; i++) u.push_back(s[i]);
    poppler::byte_array bytes = u.to_utf8();
    return std::string(bytes.begin(), bytes.end());
}

// malloc'd UTF-16 copy, freed by .NET
static char16_t *utf16(const std::string &s)
{
    poppler::ustring u = poppler::ustring::from_utf8(s.c_str(), (int)s.size());
    char16_t *o = (char16_t *)malloc((u.size() + 1) * sizeof(char16_t));
    for (size_t i = 0; i < u.size(); i++) o[i] = u[i];
    o[u.size()] = 0;
    return o;
}

static poppler::document *open_document(const std::string &path, const std::string &password)
{
    return poppler::document::load_from_file(path, password, password);
}

static bool is_dir(const std::string &p)
{
    struct stat st;
    return stat(p.c_str(), &st) == 0 && S_ISDIR(st.st_mode);
}

static std::string options_text(const Work &w)
{
    const Options &o = w.opts;
    std::ostringstream s;
    s << w.func << ": isOnlyAiTable=" << o.isOnlyAiTable << " isContainImg=" << o.isContainImg
      << " isImgsMerge=" << o.isImgsMerge << " imgDpi=" << o.imgDpi << " imgType=" << o.imgType
      << " isContainAnnot=" << o.isContainAnnot << " isAnnotToImg=" << o.isAnnotToImg
      << " isPathToImg=" << o.isPathToImg << " isContainEmptyChar=" << o.isContainEmptyChar
      << " isFlowLayout=" << o.isFlowLayout << " excelMode=" << o.excelMode
      << " isSingleSheetOfExcel=" << o.isSingleSheetOfExcel << " isAllowOcr=" << o.isAllowOcr
      << " isContainOcrBg=" << o.isContainOcrBg << " ocrLanguage=" << o.ocrLanguage
      << " htmlOptions=" << o.htmlOptions << " isCsvMerge=" << o.isCsvMerge;
    return s.str();
}

static std::vector<std::string> split_lines(const std::string &text)
{
    std::vector<std::string> lines;
    std::istringstream in(text);
    std::string line;
    while (std::getline(in, line)) {
        while (!line.empty() && (line.back() == '\r' || line.back() == ' ' || line.back() == '\f')) line.pop_back();
        if (!line.empty()) lines.push_back(line);
    }
    return lines;
}

// the page's text lines, then what OCR handed back for the page's image
static std::vector<std::string> page_lines(Work &w, int index)
{
    std::unique_ptr<poppler::page> page(w.doc->create_page(index));
    std::vector<std::string> lines;
    if (!page) return lines;
    poppler::byte_array text = page->text(poppler::rectf(), poppler::page::physical_layout).to_utf8();
    lines = split_lines(std::string(text.begin(), text.end()));
    if ((w.opts.isAllowOcr || w.opts.isOnlyAiTable) && g_ocr) {
        char dir[] = "/tmp/cpdfocrXXXXXX";
        if (mkdtemp(dir)) {
            std::string png = std::string(dir) + "/page.png";
            poppler::page_renderer renderer;
            if (renderer.render_page(page.get(), 150, 150).save(png, "png")) {
                g_ocr_results.clear();
                g_ocr(png.c_str());
                lines.insert(lines.end(), g_ocr_results.begin(), g_ocr_results.end());
            }
            unlink(png.c_str());
            rmdir(dir);
        }
    }
    return lines;
}

static std::string escaped(const std::string &s, const char *format)
{
    std::string o;
    for (unsigned char c : s) {
        if (!strcmp(format, "json")) {
            if (c == '"' || c == '\\') { o += '\\'; o += (char)c; }
            else if (c < 0x20) { char b[8]; snprintf(b, sizeof b, "\\u%04x", c); o += b; }
            else o += (char)c;
        } else if (!strcmp(format, "html")) {
            if (c == '<') o += "&lt;"; else if (c == '>') o += "&gt;"; else if (c == '&') o += "&amp;"; else o += (char)c;
        } else if (!strcmp(format, "csv")) {
            o += (char)c;
            if (c == '"') o += '"';
        } else o += (char)c;
    }
    return o;
}

static std::string rtf_escaped(const std::string &s)
{
    std::string o;
    poppler::ustring u = poppler::ustring::from_utf8(s.c_str(), (int)s.size());
    for (char16_t c : u) {
        if (c == '\\' || c == '{' || c == '}') { o += '\\'; o += (char)c; }
        else if (c < 0x80) o += (char)c;
        else o += "\\u" + std::to_string((int16_t)c) + "?";
    }
    return o;
}

static void write_document(const Work &w, const std::string &path, const std::vector<std::pair<int, std::vector<std::string>>> &pages)
{
    std::ofstream out(path, std::ios::binary);
    std::string head = options_text(w);
    if (w.ext == ".json") {
        out << "{\"options\": \"" << escaped(head, "json") << "\", \"pages\": [";
        for (size_t i = 0; i < pages.size(); i++) {
            out << (i ? ", " : "") << "{\"page\": " << pages[i].first << ", \"lines\": [";
            for (size_t j = 0; j < pages[i].second.size(); j++)
                out << (j ? ", " : "") << "\"" << escaped(pages[i].second[j], "json") << "\"";
            out << "]}";
        }
        out << "]}\n";
    } else if (w.ext == ".html") {
        out << "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" << escaped(w.name, "html")
            << "</title></head><body>\n<p>" << escaped(head, "html") << "</p>\n";
        for (auto &p : pages) {
            out << "<div class=\"page\" id=\"page" << p.first << "\">\n";
            for (auto &l : p.second) out << "<p>" << escaped(l, "html") << "</p>\n";
            out << "</div>\n";
        }
        out << "</body></html>\n";
    } else if (w.ext == ".rtf") {
        out << "{\\rtf1\\ansi\\deff0 {\\fonttbl {\\f0 Helvetica;}}\n" << rtf_escaped(head) << "\\par\n";
        for (auto &p : pages)
            for (auto &l : p.second) out << rtf_escaped(l) << "\\par\n";
        out << "}\n";
    } else if (w.ext == ".csv") {
        out << "\"" << escaped(head, "csv") << "\"\r\n";
        for (auto &p : pages)
            for (auto &l : p.second) out << "\"" << escaped(l, "csv") << "\"\r\n";
    } else {
        out << head << "\n";
        for (auto &p : pages)
            for (auto &l : p.second) out << l << "\n";
    }
}

static void *init_work(const char *func, const char *ext, const char16_t *input, const char16_t *folder,
                       const char16_t *name, const char16_t *password, Options opts, int *err)
{
    std::unique_ptr<Work> w(new Work());
    w->func = func;
    w->ext = ext;
    if (w->func == "PdfToCSV") w->ext = opts.isCsvMerge ? ".csv" : ".zip";
    w->folder = utf8(folder);
    w->name = utf8(name);
    w->opts = opts;
    std::string in = utf8(input);
    if (access(in.c_str(), R_OK) != 0 || !is_dir(w->folder)) { *err = ERR_FILE; return nullptr; }
    w->doc.reset(open_document(in, utf8(password)));
    if (!w->doc) { *err = ERR_PDFERROR; return nullptr; }
    if (w->doc->is_locked()) { *err = ERR_ENCRYPT; return nullptr; }
    *err = ERR_SUS;
    return w.release();
}

static int start_work(Work *w, const int *pages, int count, progress_fn progress, char16_t **out_name)
{
    if (!w) return 0;
    std::string path = w->folder + "/" + w->name + w->ext;
    if (w->func == "PdfToImg") {
        path = w->folder + "/" + w->name;
        mkdir(path.c_str(), 0755);
    }
    std::vector<std::pair<int, std::vector<std::string>>> done;
    for (int i = 0; i < count; i++) {
        if (w->cancelled) break;
        int number = pages[i];
        if (number < 1 || number > w->doc->pages()) continue;
        if (progress) progress(number);
        if (w->func == "PdfToImg") {
            std::unique_ptr<poppler::page> page(w->doc->create_page(number - 1));
            double dpi = w->opts.imgDpi ? w->opts.imgDpi : 72;
            poppler::page_renderer renderer;
            bool jpeg = w->opts.imgType == IMG_JPEG;
            renderer.render_page(page.get(), dpi, dpi).save(path + "/" + w->name + "_" + std::to_string(number) + (jpeg ? ".jpg" : ".png"), jpeg ? "jpeg" : "png", (int)dpi);
        } else {
            done.emplace_back(number, page_lines(*w, number - 1));
        }
    }
    if (w->func != "PdfToImg") write_document(*w, path, done);
    if (out_name) {
        free(*out_name);
        *out_name = utf16(path);
    }
    delete w;
    return 1;
}

extern "C" {

void C_InitConverter(const char16_t *resource_path) { g_resource_path = utf8(resource_path); }

int C_GetPagesCount(const char16_t *input, const char16_t *password)
{
    std::unique_ptr<poppler::document> doc(open_document(utf8(input), utf8(password)));
    return doc && !doc->is_locked() ? doc->pages() : -1;
}

// licence server stand-in: refuses every key
int C_LicenseVerify(const char *key, int is_free, const char *device_id) { return LICENSE_ERR_INVALID; }
bool C_IsSDKDeveloper() { return false; }

// no OCR key is made
char16_t *C_GetOcrSecret() { return utf16(""); }
const char16_t *C_GetOcrKey(const char *secret) { static const char16_t empty[1] = {0}; return empty; }

void C_SetOcrCallback(ocr_fn callback) { g_ocr = callback; }
void C_SetOcrResult(const char16_t *result) { g_ocr_results.push_back(utf8(result)); }

#define CONVERSION(X, EXT) \
    void *C_PdfTo##X##_InitWork(const char16_t *input, const char16_t *folder, const char16_t *name, \
                                const char16_t *password, Options opts, int *err) \
    { return init_work("PdfTo" #X, EXT, input, folder, name, password, opts, err); } \
    int C_PdfTo##X##_StartWork(Work *w, const int *pages, int count, progress_fn progress, char16_t **name) \
    { return start_work(w, pages, count, progress, name); } \
    void C_PdfTo##X##_Cancel(Work *w) { if (w) w->cancelled = true; }

CONVERSION(Word, ".docx")
CONVERSION(PPT, ".pptx")
CONVERSION(Excel, ".xlsx")
CONVERSION(Table, ".xlsx")
CONVERSION(CSV, ".csv")
CONVERSION(RTF, ".rtf")
CONVERSION(HTML, ".html")
CONVERSION(Txt, ".txt")
CONVERSION(Img, "")
CONVERSION(TableJson, ".json")
CONVERSION(JsonText, ".json")
CONVERSION(Editable, ".pdf")

}
