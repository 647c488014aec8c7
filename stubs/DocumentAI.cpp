// Stand-in for DocumentAI.dll, the document AI engine (Windows only), built on Debian's
// tesseract and leptonica. Tesseract reads text lines and finds layout blocks; leptonica reads,
// writes and converts images, normalises the background (magic color), dewarps pages, finds
// red stamp regions and the ruled lines of a table. The licence check always refuses; models
// only need to exist: nothing is read from them.
#include <tesseract/baseapi.h>
#include <leptonica/allheaders.h>
#include <sys/stat.h>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <algorithm>
#include <string>
#include <vector>

enum {
    E_SUCCESS = 0, E_FAIL = -1, E_INVALID_HANDLE = -3, E_FILE_NOT_FOUND = -4,
    E_IMAGE_UNSUPPORTED_FORMAT = -42, E_LICENSE_INVALID = -100, E_INVALID_TABLE = -200
};

struct CSImage { int width, height, channels; unsigned char *data; PIX *native_image; };
struct CSRect { int left, top, right, bottom; };
struct OCRBoxInfo { int boxes[8]; };
struct OCRRecInfo { char *text; float rec_score; int cls_label; };
struct RecResult { char label[512]; float rec_scores; int cls_labels; };
struct DetectionInfo { float left, top, right, bottom; const char *label; float score; };
struct DewarpImage { CSImage image; };
struct LineInfo { int x1, y1, x2, y2; };
struct CellTextInfo { char *text; CSRect box; float score; };
struct CellInfo { int start_row, end_row, start_col, end_col; CSRect box; char *text; int text_count; CellTextInfo *texts; };
struct TableInfo {
    CSRect bound; int row_count, col_count; float angle, confidence; int num;
    const char *table_type; char *html_str; char *json_str; int *height_of_rows, *width_of_cols;
    int horizon_line_count; LineInfo *horizon_lines; int vertical_line_count; LineInfo *vertical_lines;
    int cell_count; CellInfo *cells;
};

// every handle the engine hands out
struct Model {
    virtual ~Model() {}
};
struct TessModel : Model {
    tesseract::TessBaseAPI api;
    std::string language;
    ~TessModel() { api.End(); }
};
struct PlainModel : Model {};

static bool exists(const char *path)
{
    struct stat st;
    return path && stat(path, &st) == 0;
}

// ComDocumentAIOCR.Language to tesseract's language data
static const char *tess_language(int language)
{
    static const char *names[] = {"eng", "chi_sim", "chi_tra", "eng", "kor", "jpn", "lat", "hin", "eng"};
    return language >= 0 && language < 9 ? names[language] : "eng";
}

static int create_tess(const char *model_path, const char *language, void **handle)
{
    *handle = nullptr;
    if (!exists(model_path)) return E_FILE_NOT_FOUND;
    TessModel *m = new TessModel();
    if (m->api.Init(nullptr, language) != 0) { delete m; return E_FAIL; }
    m->language = language;
    *handle = m;
    return E_SUCCESS;
}

static int create_plain(const char *model_path, void **handle)
{
    *handle = nullptr;
    if (!exists(model_path)) return E_FILE_NOT_FOUND;
    *handle = new PlainModel();
    return E_SUCCESS;
}

// fills a CSImage from a PIX (taken over): 8-bit gray or RGB
static int to_csimage(PIX *pix, CSImage *img)
{
    memset(img, 0, sizeof *img);
    if (!pix) return E_IMAGE_UNSUPPORTED_FORMAT;
    PIX *p = pixGetDepth(pix) == 32 ? pixClone(pix) : pixConvertTo8(pix, 0);
    pixDestroy(&pix);
    int w = pixGetWidth(p), h = pixGetHeight(p), channels = pixGetDepth(p) == 32 ? 3 : 1;
    img->width = w; img->height = h; img->channels = channels; img->native_image = p;
    img->data = (unsigned char *)malloc((size_t)w * h * channels);
    unsigned char *o = img->data;
    for (int y = 0; y < h; y++) {
        l_uint32 *line = pixGetData(p) + y * pixGetWpl(p);
        for (int x = 0; x < w; x++) {
            if (channels == 1) { *o++ = GET_DATA_BYTE(line, x); continue; }
            l_int32 r, g, b;
            extractRGBValues(line[x], &r, &g, &b);
            *o++ = r; *o++ = g; *o++ = b;
        }
    }
    return E_SUCCESS;
}

static PIX *gray(CSImage *img) { return pixConvertTo8(img->native_image, 0); }
static TessModel *tess(void **handle) { return handle ? dynamic_cast<TessModel *>((Model *)*handle) : nullptr; }

static std::string trimmed(char *text)
{
    std::string s = text ? text : "";
    delete[] text;
    while (!s.empty() && isspace((unsigned char)s.back())) s.pop_back();
    size_t i = 0;
    while (i < s.size() && isspace((unsigned char)s[i])) i++;
    return s.substr(i);
}

static std::string json_escaped(const std::string &s)
{
    std::string o;
    for (unsigned char c : s) {
        if (c == '"' || c == '\\') { o += '\\'; o += (char)c; }
        else if (c < 0x20) o += ' ';
        else o += (char)c;
    }
    return o;
}

static std::string html_escaped(const std::string &s)
{
    std::string o;
    for (char c : s) {
        if (c == '<') o += "&lt;"; else if (c == '>') o += "&gt;"; else if (c == '&') o += "&amp;"; else o += c;
    }
    return o;
}

// text lines of the image; with_text false: only where they are
static int ocr_lines(TessModel *m, CSImage *img, bool with_text, OCRBoxInfo **det, OCRRecInfo **rec, int *count)
{
    *count = 0;
    if (det) *det = nullptr;
    if (rec) *rec = nullptr;
    if (!m) return E_INVALID_HANDLE;
    m->api.SetPageSegMode(tesseract::PSM_AUTO);
    m->api.SetImage(img->native_image);
    std::vector<OCRBoxInfo> boxes;
    std::vector<OCRRecInfo> texts;
    tesseract::PageIterator *it;
    if (with_text) {
        m->api.Recognize(nullptr);
        it = m->api.GetIterator();
    } else {
        it = m->api.AnalyseLayout();
    }
    if (it) {
        do {
            int l, t, r, b;
            if (!it->BoundingBox(tesseract::RIL_TEXTLINE, &l, &t, &r, &b)) continue;
            if (with_text) {
                tesseract::ResultIterator *ri = (tesseract::ResultIterator *)it;
                std::string text = trimmed(ri->GetUTF8Text(tesseract::RIL_TEXTLINE));
                if (text.empty()) continue;
                texts.push_back({strdup(text.c_str()), ri->Confidence(tesseract::RIL_TEXTLINE) / 100.0f, 0});
            }
            boxes.push_back({{l, t, r, t, r, b, l, b}});
        } while (it->Next(tesseract::RIL_TEXTLINE));
        delete it;
    }
    *count = (int)boxes.size();
    if (det) {
        *det = (OCRBoxInfo *)malloc(sizeof(OCRBoxInfo) * (boxes.size() + 1));
        std::copy(boxes.begin(), boxes.end(), *det);
    }
    if (rec) {
        texts.push_back({nullptr, 0, 0}); // end of the list, for the release
        *rec = (OCRRecInfo *)malloc(sizeof(OCRRecInfo) * texts.size());
        std::copy(texts.begin(), texts.end(), *rec);
    } else {
        for (auto &t : texts) free(t.text);
    }
    return E_SUCCESS;
}

template <class T> static T *copied(const std::vector<T> &v)
{
    T *out = (T *)malloc(sizeof(T) * (v.size() + 1));
    std::copy(v.begin(), v.end(), out);
    return out;
}

// the lines of a ruled table: horizontal (true) or vertical, merged when they lie together
static std::vector<LineInfo> ruled_lines(PIX *binary, bool horizontal)
{
    int w = pixGetWidth(binary), h = pixGetHeight(binary);
    PIX *lines = horizontal ? pixOpenBrick(nullptr, binary, std::max(20, w / 8), 1)
                            : pixOpenBrick(nullptr, binary, 1, std::max(20, h / 8));
    BOXA *boxa = pixConnComp(lines, nullptr, 8);
    std::vector<LineInfo> found;
    for (int i = 0; i < boxaGetCount(boxa); i++) {
        l_int32 x, y, bw, bh;
        boxaGetBoxGeometry(boxa, i, &x, &y, &bw, &bh);
        LineInfo l = horizontal ? LineInfo{x, y + bh / 2, x + bw - 1, y + bh / 2} : LineInfo{x + bw / 2, y, x + bw / 2, y + bh - 1};
        found.push_back(l);
    }
    boxaDestroy(&boxa);
    pixDestroy(&lines);
    std::sort(found.begin(), found.end(), [&](const LineInfo &a, const LineInfo &b) { return horizontal ? a.y1 < b.y1 : a.x1 < b.x1; });
    std::vector<LineInfo> merged;
    for (auto &l : found) {
        if (!merged.empty() && (horizontal ? l.y1 - merged.back().y1 : l.x1 - merged.back().x1) < 8) continue;
        merged.push_back(l);
    }
    return merged;
}

extern "C" {

// licence check: refuses every licence
int sdk_add_license(const char *license) { return E_LICENSE_INVALID; }
int sdk_add_license_file(const char *license_path) { return E_LICENSE_INVALID; }

int sdk_version(char *version)
{
    strcpy(version, "1.0.0-standin");
    return E_SUCCESS;
}

int sdk_model_info(const char *model_path, char *info)
{
    struct stat st;
    if (!model_path || stat(model_path, &st) != 0) return E_FILE_NOT_FOUND;
    const char *name = strrchr(model_path, '/');
    snprintf(info, 4096, "{\"model\": \"%s\", \"size\": %lld}", json_escaped(name ? name + 1 : model_path).c_str(), (long long)st.st_size);
    return E_SUCCESS;
}

int sdk_release() { return E_SUCCESS; }

int sdk_handle_release(void **handle)
{
    if (!handle || !*handle) return E_INVALID_HANDLE;
    delete (Model *)*handle;
    *handle = nullptr;
    return E_SUCCESS;
}

int sdk_image_create(const char *path, CSImage *img)
{
    memset(img, 0, sizeof *img);
    if (!exists(path)) return E_FILE_NOT_FOUND;
    return to_csimage(pixRead(path), img);
}

int sdk_image_decode(const unsigned char *buffer, int size, CSImage *img)
{
    return to_csimage(pixReadMem(buffer, size), img);
}

int sdk_image_release(CSImage *img)
{
    free(img->data);
    pixDestroy(&img->native_image);
    memset(img, 0, sizeof *img);
    return E_SUCCESS;
}

int sdk_image_save(CSImage *img, const char *path)
{
    if (!img->native_image) return E_IMAGE_UNSUPPORTED_FORMAT;
    return pixWriteImpliedFormat(path, img->native_image, 0, 0) == 0 ? E_SUCCESS : E_FAIL;
}

int sdk_image_grayscale(CSImage *src, CSImage *dst)
{
    return to_csimage(gray(src), dst);
}

// OCR
int sdk_ocr_ocr_create(const char *model_path, void **handle, int language)
{
    return create_tess(model_path, tess_language(language), handle);
}

int sdk_ocr_ocr_infer(void **handle, CSImage *img, OCRBoxInfo **det, OCRRecInfo **rec, int *count)
{
    return ocr_lines(tess(handle), img, true, det, rec, count);
}

int sdk_ocr_det_infer(void **handle, CSImage *img, OCRBoxInfo **det, int *count)
{
    return ocr_lines(tess(handle), img, false, det, nullptr, count);
}

int sdk_ocr_rec_infer(void **handle, CSImage *img, RecResult *result)
{
    memset(result, 0, sizeof *result);
    TessModel *m = tess(handle);
    if (!m) return E_INVALID_HANDLE;
    m->api.SetPageSegMode(tesseract::PSM_SINGLE_LINE);
    m->api.SetImage(img->native_image);
    std::string text = trimmed(m->api.GetUTF8Text());
    snprintf(result->label, sizeof result->label, "%s", text.c_str());
    result->rec_scores = m->api.MeanTextConf() / 100.0f;
    return E_SUCCESS;
}

int sdk_ocr_det_release_result(OCRBoxInfo *result)
{
    free(result);
    return E_SUCCESS;
}

int sdk_ocr_rec_release_result(OCRRecInfo *result)
{
    for (OCRRecInfo *r = result; r && r->text; r++) free(r->text);
    free(result);
    return E_SUCCESS;
}

// layout analysis: tesseract's blocks, labelled by their type
int sdk_detection_layout_analysis_create(const char *model_path, void **handle)
{
    return create_tess(model_path, "eng", handle);
}

int sdk_detection_layout_analysis_infer(void **handle, CSImage *img, DetectionInfo **result, int *count)
{
    *result = nullptr;
    *count = 0;
    TessModel *m = tess(handle);
    if (!m) return E_INVALID_HANDLE;
    m->api.SetPageSegMode(tesseract::PSM_AUTO);
    m->api.SetImage(img->native_image);
    m->api.Recognize(nullptr);
    std::vector<DetectionInfo> found;
    tesseract::ResultIterator *it = m->api.GetIterator();
    if (it) {
        do {
            int l, t, r, b;
            if (!it->BoundingBox(tesseract::RIL_BLOCK, &l, &t, &r, &b)) continue;
            using namespace tesseract;
            const char *label;
            switch (it->BlockType()) {
            case PT_HEADING_TEXT: case PT_CAPTION_TEXT: label = "title"; break;
            case PT_TABLE: label = "table"; break;
            case PT_FLOWING_IMAGE: case PT_HEADING_IMAGE: case PT_PULLOUT_IMAGE: label = "figure"; break;
            case PT_HORZ_LINE: case PT_VERT_LINE: case PT_NOISE: continue;
            default: label = "text";
            }
            found.push_back({(float)l, (float)t, (float)r, (float)b, label, std::max(0.0f, it->Confidence(tesseract::RIL_BLOCK)) / 100.0f});
        } while (it->Next(tesseract::RIL_BLOCK));
        delete it;
    }
    *count = (int)found.size();
    *result = copied(found);
    return E_SUCCESS;
}

// seal (stamp) detection: the connected red regions
int sdk_detection_seal_create(const char *model_path, void **handle)
{
    return create_plain(model_path, handle);
}

int sdk_detection_seal_infer(void **handle, CSImage *img, DetectionInfo **result, int *count)
{
    *result = nullptr;
    *count = 0;
    if (!handle || !*handle) return E_INVALID_HANDLE;
    PIX *rgb = pixConvertTo32(img->native_image);
    int w = pixGetWidth(rgb), h = pixGetHeight(rgb);
    PIX *red = pixCreate(w, h, 1);
    for (int y = 0; y < h; y++) {
        l_uint32 *line = pixGetData(rgb) + y * pixGetWpl(rgb);
        for (int x = 0; x < w; x++) {
            l_int32 r, g, b;
            extractRGBValues(line[x], &r, &g, &b);
            if (r > 120 && r > g + 60 && r > b + 60) pixSetPixel(red, x, y, 1);
        }
    }
    PIX *joined = pixCloseBrick(nullptr, red, 15, 15);
    BOXA *boxa = pixConnComp(joined, nullptr, 8);
    std::vector<DetectionInfo> found;
    for (int i = 0; i < boxaGetCount(boxa); i++) {
        l_int32 x, y, bw, bh, pixels = 0;
        boxaGetBoxGeometry(boxa, i, &x, &y, &bw, &bh);
        if (bw < 10 || bh < 10) continue;
        BOX *box = boxCreate(x, y, bw, bh);
        PIX *part = pixClipRectangle(red, box, nullptr);
        pixCountPixels(part, &pixels, nullptr);
        pixDestroy(&part);
        boxDestroy(&box);
        found.push_back({(float)x, (float)y, (float)(x + bw - 1), (float)(y + bh - 1), "seal", (float)pixels / (bw * bh)});
    }
    boxaDestroy(&boxa);
    // a region inside another (the stamp's own text or ring) is part of that stamp
    std::vector<DetectionInfo> stamps;
    for (auto &d : found) {
        if (std::none_of(found.begin(), found.end(), [&](const DetectionInfo &o) {
                return &o != &d && o.left <= d.left && o.top <= d.top && o.right >= d.right && o.bottom >= d.bottom;
            }))
            stamps.push_back(d);
    }
    pixDestroy(&joined);
    pixDestroy(&red);
    pixDestroy(&rgb);
    *count = (int)stamps.size();
    *result = copied(stamps);
    return E_SUCCESS;
}

int sdk_detection_release_result(DetectionInfo *result)
{
    free(result);
    return E_SUCCESS;
}

// image enhancement
int sdk_image_magic_color_create(const char *model_path, void **handle)
{
    return create_plain(model_path, handle);
}

int sdk_image_magic_color_infer(void **handle, CSImage *img, CSImage *out)
{
    memset(out, 0, sizeof *out);
    if (!handle || !*handle) return E_INVALID_HANDLE;
    PIX *page = gray(img);
    PIX *normalised = pixBackgroundNormSimple(page, nullptr, nullptr);
    if (normalised) pixDestroy(&page);
    return to_csimage(normalised ? normalised : page, out);
}

int sdk_image_dewarp_create(const char *model_path, void **handle)
{
    return create_plain(model_path, handle);
}

int sdk_image_dewarp_infer(void **handle, CSImage *img, DewarpImage *out)
{
    memset(out, 0, sizeof *out);
    if (!handle || !*handle) return E_INVALID_HANDLE;
    PIX *page = gray(img), *dewarped = nullptr;
    if (dewarpSinglePage(page, 0, 1, 1, 0, &dewarped, nullptr, 0) != 0 || !dewarped)
        dewarped = pixCopy(nullptr, page); // too few text lines: the page unchanged
    pixDestroy(&page);
    return to_csimage(dewarped, &out->image);
}

// table recognition: ruled lines make the rows and columns, tesseract reads each cell
int sdk_table_rec_create(const char *model_path, int enable_table_detection, int enable_ocr_rec, int language, void **handle)
{
    return create_tess(model_path, tess_language(language), handle);
}

int sdk_table_rec_create_by_models(void *ocr_handle, void *detection_handle, void **handle)
{
    *handle = nullptr;
    TessModel *ocr = ocr_handle ? dynamic_cast<TessModel *>((Model *)ocr_handle) : nullptr;
    if (!ocr) return E_INVALID_HANDLE;
    TessModel *m = new TessModel();
    if (m->api.Init(nullptr, ocr->language.c_str()) != 0) { delete m; return E_FAIL; }
    m->language = ocr->language;
    *handle = m;
    return E_SUCCESS;
}

int sdk_table_rec_infer(void **handle, CSImage *img, int enable_table_detection, int enable_ocr_rec, int table_type, TableInfo **result, int *count)
{
    *result = nullptr;
    *count = 0;
    TessModel *m = tess(handle);
    if (!m) return E_INVALID_HANDLE;
    PIX *page = gray(img);
    PIX *binary = pixConvertTo1(page, 128);
    std::vector<LineInfo> rows = ruled_lines(binary, true), cols = ruled_lines(binary, false);
    pixDestroy(&binary);
    if (rows.size() < 2 || cols.size() < 2) {
        pixDestroy(&page);
        return E_INVALID_TABLE;
    }
    TableInfo *t = (TableInfo *)calloc(1, sizeof(TableInfo));
    t->bound = {cols.front().x1, rows.front().y1, cols.back().x1, rows.back().y1};
    t->row_count = (int)rows.size() - 1;
    t->col_count = (int)cols.size() - 1;
    t->table_type = "framed";
    std::vector<int> heights, widths;
    for (int r = 0; r < t->row_count; r++) heights.push_back(rows[r + 1].y1 - rows[r].y1);
    for (int c = 0; c < t->col_count; c++) widths.push_back(cols[c + 1].x1 - cols[c].x1);
    std::vector<CellInfo> cells;
    std::string json = "{\"rows\": " + std::to_string(t->row_count) + ", \"cols\": " + std::to_string(t->col_count) + ", \"cells\": [";
    std::string html = "<table>";
    float confidence = 0;
    m->api.SetPageSegMode(tesseract::PSM_SINGLE_BLOCK);
    m->api.SetImage(page);
    for (int r = 0; r < t->row_count; r++) {
        html += "<tr>";
        for (int c = 0; c < t->col_count; c++) {
            CSRect box = {cols[c].x1, rows[r].y1, cols[c + 1].x1, rows[r + 1].y1};
            std::string text;
            float score = 0;
            if (enable_ocr_rec && box.right - box.left > 12 && box.bottom - box.top > 12) {
                m->api.SetRectangle(box.left + 6, box.top + 6, box.right - box.left - 12, box.bottom - box.top - 12);
                text = trimmed(m->api.GetUTF8Text());
                score = m->api.MeanTextConf() / 100.0f;
            }
            confidence += score;
            CellInfo cell = {r, r, c, c, box, strdup(text.c_str()), 0, nullptr};
            if (!text.empty()) {
                cell.text_count = 1;
                cell.texts = (CellTextInfo *)malloc(sizeof(CellTextInfo));
                cell.texts[0] = {strdup(text.c_str()), box, score};
            }
            cells.push_back(cell);
            json += std::string(cells.size() > 1 ? ", " : "") + "{\"row\": " + std::to_string(r) + ", \"col\": " + std::to_string(c) +
                    ", \"box\": [" + std::to_string(box.left) + ", " + std::to_string(box.top) + ", " + std::to_string(box.right) + ", " +
                    std::to_string(box.bottom) + "], \"text\": \"" + json_escaped(text) + "\"}";
            html += "<td>" + html_escaped(text) + "</td>";
        }
        html += "</tr>";
    }
    pixDestroy(&page);
    t->confidence = confidence / cells.size();
    t->json_str = strdup((json + "]}").c_str());
    t->html_str = strdup((html + "</table>").c_str());
    t->height_of_rows = copied(heights);
    t->width_of_cols = copied(widths);
    t->horizon_line_count = (int)rows.size();
    t->horizon_lines = copied(rows);
    t->vertical_line_count = (int)cols.size();
    t->vertical_lines = copied(cols);
    t->cell_count = (int)cells.size();
    t->cells = copied(cells);
    *result = t;
    *count = 1;
    return E_SUCCESS;
}

int sdk_table_rec_release_result(TableInfo *result, int count)
{
    for (int i = 0; result && i < count; i++) {
        TableInfo &t = result[i];
        for (int c = 0; c < t.cell_count; c++) {
            for (int k = 0; k < t.cells[c].text_count; k++) free(t.cells[c].texts[k].text);
            free(t.cells[c].texts);
            free(t.cells[c].text);
        }
        free(t.cells); free(t.horizon_lines); free(t.vertical_lines);
        free(t.height_of_rows); free(t.width_of_cols); free(t.json_str); free(t.html_str);
    }
    free(result);
    return E_SUCCESS;
}

}
