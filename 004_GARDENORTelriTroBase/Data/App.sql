-- 应用数据库的表结构与固定数据. 每张表对应 Base.Model.App 中同名的类.
-- 模板ID = 功能ID (3 位) + 仪表ID (3 位) + 001; 功能与仪表的组合以模板ID为 id, 任务的 func_meter_id 即模板ID.

CREATE TABLE t_functions (
    id TEXT PRIMARY KEY NOT NULL,
    name TEXT NOT NULL
);

CREATE TABLE t_meters (
    id TEXT PRIMARY KEY NOT NULL,
    name TEXT NOT NULL
);

CREATE TABLE t_func_meter_links (
    id TEXT PRIMARY KEY NOT NULL,
    function_id TEXT NOT NULL REFERENCES t_functions (id),
    meter_id TEXT NOT NULL REFERENCES t_meters (id)
);

-- 测试任务: id 为测试ID
CREATE TABLE t_task_items (
    id TEXT PRIMARY KEY NOT NULL,
    func_meter_id TEXT NOT NULL REFERENCES t_func_meter_links (id)
);

-- 测试报告: 一个结果文件 (path 为相对于当前目录的文件夹, state 1 测试中, 2 完成)
CREATE TABLE t_test_results (
    id TEXT PRIMARY KEY NOT NULL,
    name TEXT NOT NULL,
    func_meter_id TEXT,
    path TEXT NOT NULL,
    state INTEGER NOT NULL,
    create_time TEXT NOT NULL
);

-- 报告的关联文件 (如加载的无源报告)
CREATE TABLE t_result_links (
    id TEXT PRIMARY KEY NOT NULL,
    name TEXT NOT NULL,
    result_id TEXT NOT NULL,
    type INTEGER NOT NULL,
    path TEXT NOT NULL,
    create_time TEXT NOT NULL
);

INSERT INTO t_functions (id, name) VALUES
    ('001', 'Passive'),
    ('002', 'LteSiso'),
    ('003', 'LteMimo'),
    ('005', 'GsmSiso'),
    ('006', 'GprsSiso'),
    ('007', 'EgprsSiso'),
    ('008', 'Cdma2kSiso'),
    ('009', 'FR1NsaSiso'),
    ('010', 'FR1SaSiso'),
    ('011', 'BtSiso'),
    ('013', 'WifiApSiso'),
    ('014', 'WifiStaSiso');

INSERT INTO t_meters (id, name) VALUES
    ('001', 'Keysight E5071C'),
    ('002', 'R&S CMW500'),
    ('004', 'Anritsu MT8821C'),
    ('005', 'R&S ZNB8'),
    ('006', 'R&S ZVB8'),
    ('007', 'Keysight UXM E7515A'),
    ('009', 'Anritsu MT8000A'),
    ('011', 'R&S ZND8'),
    ('013', 'Anritsu MT8821C + MT8000A');

INSERT INTO t_func_meter_links (id, function_id, meter_id) VALUES
    ('001001001', '001', '001'),
    ('001005001', '001', '005'),
    ('001006001', '001', '006'),
    ('001011001', '001', '011'),
    ('002002001', '002', '002'),
    ('003007001', '003', '007'),
    ('005002001', '005', '002'),
    ('005004001', '005', '004'),
    ('006002001', '006', '002'),
    ('006004001', '006', '004'),
    ('007002001', '007', '002'),
    ('007004001', '007', '004'),
    ('008002001', '008', '002'),
    ('008004001', '008', '004'),
    ('009013001', '009', '013'),
    ('010009001', '010', '009'),
    ('011002001', '011', '002'),
    ('013002001', '013', '002'),
    ('014002001', '014', '002');
