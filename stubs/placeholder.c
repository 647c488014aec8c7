/* Empty placeholder for a third-party DLL (opencv_world420, opencv_world479, tess430_vc2010,
 * zlibwapi) that the SDK only loads and never calls. */
